using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;

namespace BrineNor.Services
{
    /// <summary>
    /// Base class for XML based application settings.
    /// </summary>
    public abstract class XmlSettingsBase
    {
        /// <summary>
        /// Loads settings from the application data folder named after the company and product of the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly defining the company and product.</param>
        /// <param name="transform">An optional XSLT transform to apply to the settings before deserialization.</param>
        /// <returns></returns>
        public static T Load<T>(Assembly assembly, TextReader transform) where T : XmlSettingsBase, new()
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            // The settings path is ApplicationData/Company/Product/settings.xml. For example,
            // company "Co" and product "App" give ...\Co\App\settings.xml.
            var applicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            var companyAttributes = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true).Cast<AssemblyCompanyAttribute>();
            // Company and product form the folder path, so a missing attribute throws instead of
            // falling back to some other folder.
            var companyName = companyAttributes.FirstOrDefault()?.Company ?? throw new InvalidOperationException("Assembly company attribute is undefined.");

            var titleAttributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true).Cast<AssemblyProductAttribute>();
            var titleName = titleAttributes.FirstOrDefault()?.Product ?? throw new InvalidOperationException("Assembly product attribute is undefined.");

            var fileName = Path.Combine(applicationDataPath, companyName, titleName, "settings.xml");

            return Load<T>(fileName, transform);
        }

        /// <summary>
        /// Loads application settings from the specified file name.
        /// </summary>
        /// <param name="fileName">File path to a settings file.</param>
        public static T Load<T>(string fileName) where T : XmlSettingsBase, new()
        {
            // Without a transform, the file is deserialized as stored.
            return Load<T>(fileName, null);
        }

        /// <summary>
        /// Loads application settings from a file with optional transformation.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="transform"></param>
        public static T Load<T>(string fileName, TextReader? transform) where T : XmlSettingsBase, new()
        {
            T settings;

            // Load settings from the specified path if it exists.
            try
            {
                // A missing file is not an error: defaults from new T() are used, and a later Save
                // creates the file.
                if (File.Exists(fileName))
                {
                    using var input = new StreamReader(fileName);

                    settings = Load<T>(input, transform);
                }
                else
                {
                    settings = new T();
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException) // Not all forms of I/O and OS exceptions are caught in .NET Core 6.
            {
                // A locked or forbidden file yields defaults instead of throwing.
                settings = new T();
            }

            // The path is recorded even when defaults were used, so the parameterless Save writes
            // back to this same file.
            settings.settingsFile = fileName;

            return settings;
        }

        /// <summary>
        /// Loads settings from the specified input file.
        /// </summary>
        /// <param name="input">A reader targeting an application settings file.</param>
        /// <param name="transform">An optional XSLT transform to apply to the settings before deserialization.</param>
        public static T Load<T>(TextReader input, TextReader? transform) where T : XmlSettingsBase, new()
        {
            // These are declared outside the try so that finally can release them on every exit
            // path.
            MemoryStream? resultStream = null;
            XmlWriter? resultWriter = null;

            try
            {
                using var inputReader = XmlReader.Create(input);
                var serializer = new XmlSerializer(typeof(T));

                if (transform == null)
                {
                    return (T)serializer.Deserialize(inputReader)!;
                }

                using var xslReader = XmlReader.Create(transform);

                // Transform the XML using the specified stylesheet.
                var xmlTransform = new XslCompiledTransform();
                xmlTransform.Load(xslReader);
                resultStream = new MemoryStream();
                resultWriter = XmlWriter.Create(resultStream);
                // The transform output is buffered in memory and then read back in full for
                // deserialization.
                xmlTransform.Transform(inputReader, resultWriter);

                // Deserialize the memory stream.
                resultStream.Position = 0;
                // Reading starts from position 0, which is set above. Without that, the reader
                // would start at the end of the stream.
                using var resultReader = XmlReader.Create(resultStream);

                return (T)serializer.Deserialize(resultReader)!;
            }
            catch (Exception exception) when (exception is SerializationException || exception is InvalidOperationException)
            {
            }
            finally
            {
                // Runs on every exit, including both returns inside the try.
                resultWriter?.Close();
                resultStream?.Dispose();
            }

            // Reached only after a caught serialization or InvalidOperationException, such as
            // malformed XML, so unreadable content yields defaults.
            return new T();
        }

        private string? settingsFile;

        /// <summary>
        /// Saves to the file path.
        /// </summary>
        public void Save()
        {
            // Requires an earlier file Load or Save(fileName) to have set the path.
            Save(settingsFile!);
        }

        /// <summary>
        /// Saves application settings to the specified file.
        /// </summary>
        /// <param name="fileName">The full path to the settings file.</param>
        public void Save(string fileName)
        {
            var directory = Path.GetDirectoryName(fileName);

            try
            {
                // Missing parent folders are created, so the first save after a defaults-only Load
                // can succeed.
                if (directory != null && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                using var output = new StreamWriter(fileName);

                Save(output);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException) // Not all forms of I/O and OS exceptions are caught in .NET Core 6.
            {
                // Ignore failures to write the settings file.
            }

            // Set even when the write failed, so later Save() calls target this path.
            settingsFile = fileName;
        }

        /// <summary>
        /// Saves application settings to the specified stream writer.
        /// </summary>
        /// <param name="output">A writer targeting the output stream.</param>
        public void Save(TextWriter output)
        {
            try
            {
                var namespaces = new XmlSerializerNamespaces();
                // An empty prefix and namespace keep the serializer from adding its default xsi
                // and xsd declarations.
                namespaces.Add(string.Empty, string.Empty); // Make namespace blank.

                // GetType() serializes the concrete derived class, so subclass properties are
                // written and not just the base.
                var serializer = new XmlSerializer(this.GetType());
                serializer.Serialize(output, this, namespaces);
            }
            catch (SerializationException)
            {
            }
        }
    }
}
