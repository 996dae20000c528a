namespace RenteTo.Athenaeum.Logging
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    /// <summary>
    /// Provides an implementation of the <see cref="ILogWriter" /> interface that outputs to a file.
    /// </summary>
    public class FileLogWriter : ILogWriter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileLogWriter" /> class using the specified file name.
        /// </summary>
        /// <param name="fileName">The name of the file to log entries to.</param>
        /// <exception cref="ArgumentNullException"><paramref name="fileName" /> is null.</exception>
        public FileLogWriter(string fileName)
        {
            // The check runs before Path.GetFullPath so a null name is reported against this
            // parameter and not from inside the path API.
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            // The name is resolved to an absolute path once, against the current directory at
            // construction. Later changes to the current directory do not move the log. The other
            // constructors also end here.
            this.FileName = Path.GetFullPath(fileName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileLogWriter" /> class using the specified product
        /// assembly and whether to log for all users or not.
        /// </summary>
        /// <param name="productAssembly">The assembly of the application using the file system.</param>
        /// <param name="allUsers">Indicates whether to log file for all users or not.</param>
        /// <exception cref="ArgumentNullException"><paramref name="productAssembly" /> is null.</exception>
        public FileLogWriter(Assembly productAssembly, bool allUsers)
            : this(GetCompanyName(productAssembly), GetProductName(productAssembly), allUsers)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileLogWriter" /> class using the specified company name,
        /// product name, and whether to log for all users or not.
        /// </summary>
        /// <param name="companyName">The name of the company logging the entries.</param>
        /// <param name="productName">The name of the application logging the entries.</param>
        /// <param name="allUsers">Indicates whether to log file for all users or not.</param>
        /// <exception cref="ArgumentNullException"><paramref name="companyName" /> is null or
        /// <paramref name="productName" /> is null.</exception>
        public FileLogWriter(string companyName, string productName, bool allUsers)
            : this(GetFileName(companyName, productName, allUsers))
        {
        }

        /// <summary>
        /// Gets the name of the file to log entries to.
        /// </summary>
        /// <value>The name of the file to log entries to.</value>
        public string FileName
        {
            get;
        }

        /// <summary>
        /// Writes a log entry.
        /// </summary>
        /// <param name="entry">The log entry to write.</param>
        public void Write(LogEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            // Path.GetDirectoryName returns null for a root path, so the null test keeps
            // Directory.Exists from receiving null.
            var directoryPath = Path.GetDirectoryName(this.FileName);

            if (directoryPath != null && !Directory.Exists(directoryPath))
            {
                // The folder is checked and created on every write, not only at construction, so a
                // folder deleted while the writer is alive is created again before the append.
                Directory.CreateDirectory(directoryPath);
            }

            var value = new StringBuilder();

            // Each entry starts with one tab-separated line: timestamp, category, severity,
            // message. The "s" specifier gives the sortable form yyyy-MM-ddTHH:mm:ss with no
            // offset, so the kind of DateTime is not recorded. A null category, severity or
            // message appears as an empty field.
            value.AppendFormat(CultureInfo.CurrentCulture, "{0:s}\t{1}\t{2}\t{3}", entry.DateTime, entry.Category, entry.Severity, entry.Message);
            value.AppendLine();

            // Exception details are framed by dashed lines, so a multi-line report stays visually
            // apart from the single-line entries around it.
            if (entry.Exception != null)
            {
                value.AppendLine(@"--------------------------------------------------------------------------------");
                value.AppendLine(LogEntry.GetExceptionDetails(entry.Exception));
                value.AppendLine(@"--------------------------------------------------------------------------------");
            }

            // The whole entry is built first and appended in one call, which creates the file if
            // it does not exist yet. I/O errors are not caught and reach the caller.
            File.AppendAllText(this.FileName, value.ToString());
        }

        private static string GetCompanyName(Assembly productAssembly)
        {
            if (productAssembly == null)
            {
                throw new ArgumentNullException("productAssembly");
            }

            // Only attributes declared on the assembly itself are read. When none is present this
            // returns null, and GetFileName then throws ArgumentNullException for companyName.
            var attribute = productAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)
                .Cast<AssemblyCompanyAttribute>()
                .FirstOrDefault();

            return attribute?.Company;
        }

        private static string GetFileName(string companyName, string productName, bool allUsers)
        {
            if (companyName == null)
            {
                throw new ArgumentNullException("companyName");
            }

            if (productName == null)
            {
                throw new ArgumentNullException("productName");
            }

            // allUsers chooses the machine-wide application data folder. Otherwise the roaming
            // folder of the current user is used.
            var user = allUsers
                ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                : Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // The file name comes from the UTC time at construction, so each writer gets its own
            // file. Two writers built within the same second share one file.
            var fileName = DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture) + ".log";

            // The result is <data folder>\<company>\<product>\<timestamp>.log. Both names become
            // folder levels, so they must be valid path segments.
            return Path.Combine(user, companyName, productName, fileName);
        }

        private static string GetProductName(Assembly productAssembly)
        {
            if (productAssembly == null)
            {
                throw new ArgumentNullException("productAssembly");
            }

            // Only attributes declared on the assembly itself are read. A missing attribute gives
            // null, and GetFileName then throws ArgumentNullException for productName.
            var attribute = productAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)
                .Cast<AssemblyProductAttribute>()
                .FirstOrDefault();

            return attribute?.Product;
        }
    }
}
