using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;

namespace RenteTo.Athenaeum.Configuration
{
    /// <summary>
    /// Provides the ability to persist a class to an XML file.
    /// </summary>
    public abstract class XmlSettingsBase
    {
        private string settingsFile;

        /// <summary>
        /// Loads a configuration from the current application's settings file, or the default configuration if the file does not exist.
        /// </summary>
        /// <typeparam name="T">The type of configuration.</typeparam>
        /// <returns>The configuration instance.</returns>
        public static T Load<T>() where T : XmlSettingsBase, new() => Load<T>(Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly(), null);

        /// <summary>
        /// Loads the configuration from an assembly's settings file, or the default configuration if the file does not exist.
        /// </summary>
        /// <param name="assembly">The assembly containing the settings file.</param>
        /// <param name="transform">The XSLT to use to transform settings on load or <paramref name="null"/> to load settings unmodified.</param>
        /// <exception cref="ArgumentNullException">The argument <paramref name="assembly"/> is <see cref="null"/>.</exception>
        /// <exception cref="ArgumentException">The argument <paramref name="assembly"/> does not define <see cref="AssemblyCompanyAttribute"/>, or does not define <see cref="AssemblyProductAttribute"/>.</exception>
        /// <typeparam name="T">The type of configuration.</typeparam>
        /// <returns>The configuration instance.</returns>
        public static T Load<T>(Assembly assembly, TextReader transform) where T : XmlSettingsBase, new()
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            // Only the first company attribute is used, and inherited ones are also searched. A
            // missing attribute becomes null here and is rejected below.
            var companyName = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true).Cast<AssemblyCompanyAttribute>().FirstOrDefault()?.Company;
            if (companyName == null)
                throw new ArgumentException(Properties.Resources.ArgumentException_AssemblyCompanyAttributeIsUndefined, "assembly");

            var productName = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true).Cast<AssemblyProductAttribute>().FirstOrDefault()?.Product;
            if (productName == null)
                throw new ArgumentException(Properties.Resources.ArgumentException_AssemblyProductAttributeIsUndefined, "assembly");

            // The file is built from the roaming application-data folder plus company and product,
            // for example "...\AppData\Roaming\Contoso\Widget\settings.xml" when the company is
            // "Contoso" and the product is "Widget".
            return Load<T>(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), companyName, productName, "settings.xml"), transform);
        }

        /// <summary>
        /// Loads a configuration from a settings file, or the default configuration if the file does not exist.
        /// </summary>
        /// <param name="fileName">The name of the settings file.</param>
        /// <exception cref="ArgumentNullException">The argument <paramref name="fileName"/> is <see cref="null"/>.</exception>
        /// <typeparam name="T">The type of configuration.</typeparam>
        /// <returns>The configuration instance.</returns>
        public static T Load<T>(string fileName) where T : XmlSettingsBase, new() => Load<T>(fileName, null);

        /// <summary>
        /// Loads a configuration from a settings file, or the default configuration if the file does not exist.
        /// </summary>
        /// <param name="fileName">The name of the settings file.</param>
        /// <param name="transform">The XSLT to use to transform settings on load or <paramref name="null"/> to load settings unmodified.</param>
        /// <exception cref="ArgumentNullException">The argument <paramref name="fileName"/> is <see cref="null"/>.</exception>
        /// <typeparam name="T">The type of configuration.</typeparam>
        /// <returns>The configuration instance.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "This is a bug in FxCop.")]
        public static T Load<T>(string fileName, TextReader transform) where T : XmlSettingsBase, new()
        {
            T result;

            try
            {
                // A missing file is treated as a first run and gives defaults. Read and permission
                // failures below also give defaults, so this overload only throws for other kinds
                // of errors.
                if (File.Exists(fileName))
                    using (var readStream = new StreamReader(fileName))
                        result = Load<T>(readStream, transform);
                else
                    result = new T();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                result = new T();
            }

            // The path is recorded even when defaults were returned, so a later parameterless Save
            // writes to the file that was asked for and creates it if it was missing.
            result.settingsFile = fileName;
            return result;
        }

        /// <summary>
        /// Loads a configuration from an input stream.
        /// </summary>
        /// <param name="input">The input stream.</param>
        /// <param name="transform">The XSLT to use to transform settings on load or <paramref name="null"/> to load settings unmodified.</param>
        /// <typeparam name="T">The type of configuration.</typeparam>
        /// <returns>The configuration instance.</returns>
        public static T Load<T>(TextReader input, TextReader transform) where T : XmlSettingsBase, new()
        {
            MemoryStream writeStream = null;
            XmlWriter writeXml = null;

            try
            {
                // The serializer is created for the requested type T, so the XML root must match
                // what T serializes to, or Deserialize throws InvalidOperationException.
                var xs = new XmlSerializer(typeof(T));

                if (transform != null)
                {
                    var xslt = new XslCompiledTransform();
                    var transformXml = XmlReader.Create(transform);
                    xslt.Load(transformXml);

                    writeStream = new MemoryStream();
                    writeXml = XmlWriter.Create(writeStream);

                    var readXml = XmlReader.Create(input);
                    xslt.Transform(readXml, writeXml);

                    // The transform leaves the memory stream positioned at its end, so it is
                    // rewound before the serializer reads the result back.
                    writeStream.Position = 0;
                    return (T)xs.Deserialize(writeStream);
                }

                return (T)xs.Deserialize(input);
            }
            catch (Exception ex) when (ex is SerializationException || ex is InvalidOperationException)
            {
            }
            finally
            {
                // Closing the writer also closes the memory stream under it, so the reference is
                // cleared to keep the next block from disposing it a second time. The stream is
                // disposed directly only when it was created but the writer was not.
                if (writeXml != null)
                {
                    writeXml.Close();
                    writeStream = null;
                }

                if (writeStream != null)
                    writeStream.Dispose();
            }

            // Reached only when deserialization or the transform failed with a serialization or
            // invalid-operation error, so malformed or mismatched XML yields default settings
            // rather than an exception.
            return new T();
        }

        /// <summary>
        /// Loads the configuration from an assembly's settings file, or the default configuration if the file does not exist.
        /// </summary>
        /// <param name="transform">The XSLT to use to transform settings on load or <paramref name="null"/> to load settings unmodified.</param>
        /// <typeparam name="T">The type of configuration.</typeparam>
        /// <returns>The configuration instance.</returns>
        public static T Load<T>(TextReader transform) where T : XmlSettingsBase, new() => Load<T>(Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly(), transform);

        /// <summary>
        /// Saves the current configuration to the same file that it was loaded from, or does nothing if the file cannot be written to.
        /// </summary>
        public void Save() => Save(settingsFile);

        /// <summary>
        /// Saves the current configuration to a settings file, or does nothing if the file cannot be written to.
        /// </summary>
        /// <param name="fileName">The name of the settings file.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "This is a bug in FxCop.")]
        public void Save(string fileName)
        {
            var path = Path.GetDirectoryName(fileName);

            try
            {
                // Path.GetDirectoryName returns null for a root path and an empty result for a
                // bare file name. Both skip creation, because CreateDirectory would throw for them.
                if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                    Directory.CreateDirectory(path);

                using (var writeStream = new StreamWriter(fileName))
                    Save(writeStream);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }

            // The target is remembered even when the write failed, so later parameterless saves
            // keep aiming at this file.
            settingsFile = fileName;
        }

        /// <summary>
        /// Saves the configuration to an output stream.
        /// </summary>
        /// <param name="output">The output stream.</param>
        public void Save(TextWriter output)
        {
            try
            {
                var ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the serializer from adding
                // its default xsi and xsd declarations to the root element.
                ns.Add(string.Empty, string.Empty);

                // The runtime type is used instead of the base type, so the members of the derived
                // settings class are written out.
                var xs = new XmlSerializer(GetType());
                xs.Serialize(output, this, ns);
            }
            catch (SerializationException)
            {
            }
        }
    }
}
