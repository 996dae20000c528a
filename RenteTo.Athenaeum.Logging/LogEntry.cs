namespace RenteTo.Athenaeum.Logging
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Represents a log entry.
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogEntry" /> class using the specified date time, message,
        /// severity, category, and error information.
        /// </summary>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="category">The category of the log entry.</param>
        /// <param name="exception">The error information of the log entry.</param>
        /// <param name="message">The message of the log entry.</param>
        public LogEntry(DateTime dateTime, Enum severity, Enum category, Exception exception, string message)
        {
            // Values are stored exactly as given without validation, so any reference argument may
            // be null. The entry is immutable after construction.
            this.DateTime = dateTime;
            this.Message = message;
            this.Severity = severity;
            this.Category = category;
            this.Exception = exception;
        }

        /// <summary>
        /// Gets the category of the log entry.
        /// </summary>
        /// <value>The category of the log entry.</value>
        public Enum Category
        {
            get;
        }

        /// <summary>
        /// Gets the date and time the log entry was made.
        /// </summary>
        /// <value>The date and time the log entry was made.</value>
        public DateTime DateTime
        {
            get;
        }

        /// <summary>
        /// Gets the error information for the log entry.
        /// </summary>
        /// <value>The error information for the log entry.</value>
        public Exception Exception
        {
            get;
        }

        /// <summary>
        /// Gets the message of the log entry.
        /// </summary>
        /// <value>The message of the log entry.</value>
        public string Message
        {
            get;
        }

        /// <summary>
        /// Gets the severity of the log entry.
        /// </summary>
        /// <value>The severity of the log entry.</value>
        public Enum Severity
        {
            get;
        }

        /// <summary>
        /// Appends environment information to the exception.
        /// </summary>
        /// <param name="exception">The exception to append environment information to.</param>
        public static void AppendEnvironmentInfo(Exception exception)
        {
            // The presence of the machine-name key marks the exception as already enriched, so a
            // second call does nothing. Without this, IDictionary.Add would throw on the duplicate
            // keys.
            if (exception == null || exception.Data.Contains("Environment.MachineName"))
            {
                return;
            }

            try
            {
                // Environment.MachineName throws InvalidOperationException when the name cannot be
                // read. A fixed text is stored instead, so the later keys are still added.
                exception.Data.Add("Environment.MachineName", Environment.MachineName);
            }
            catch (InvalidOperationException)
            {
                exception.Data.Add("Environment.MachineName", "The name of this computer cannot be obtained.");
            }

            // This timestamp is local time in the current culture, unlike the UTC times that
            // entries normally carry.
            exception.Data.Add("Environment.TimeStamp", DateTime.Now.ToString(CultureInfo.CurrentCulture));
            // GetEntryAssembly returns null when the process was not started from a managed
            // executable, hence the fallback text.
            var entryAssembly = Assembly.GetEntryAssembly();
            exception.Data.Add(
                "Environment.EntryAssembly",
                entryAssembly?.FullName ?? "The entry assembly cannot be determined.");

            try
            {
                // Both values are read inside one try, so an unloaded domain gives placeholder
                // text for both keys.
                exception.Data.Add("Environment.AppDomainName", AppDomain.CurrentDomain.FriendlyName);
                exception.Data.Add("Environment.BaseDirectory", AppDomain.CurrentDomain.BaseDirectory);
            }
            catch (AppDomainUnloadedException)
            {
                exception.Data.Add(
                    "Environment.AppDomainName",
                    "The operation is attempted on an unloaded application domain.");
                exception.Data.Add(
                    "Environment.BaseDirectory",
                    "The operation is attempted on an unloaded application domain.");
            }

            // This is the thread principal's identity name, which can differ from the Windows
            // account recorded next. It is null when the application set no principal.
            exception.Data.Add("Environment.ThreadIdentity", Thread.CurrentPrincipal?.Identity?.Name);

            try
            {
                // Reading the Windows identity may demand permissions the caller lacks. That
                // SecurityException is turned into text so the report is still complete.
                exception.Data.Add("Environment.WindowsIdentity", WindowsIdentity.GetCurrent().Name);
            }
            catch (System.Security.SecurityException)
            {
                exception.Data.Add(
                    "Environment.WindowsIdentity",
                    "The caller does not have the correct permissions.");
            }
            catch (PlatformNotSupportedException)
            {
                exception.Data.Add(
                    "Environment.WindowsIdentity",
                    "Windows identities are not supported on this platform.");
            }
        }

        /// <summary>
        /// Gets a formatted string displaying detailed information about the specified exception.
        /// </summary>
        /// <param name="exception">The exception to get details about.</param>
        /// <returns>A formatted string displaying detailed information about the specified exception.</returns>
        public static string GetExceptionDetails(Exception exception)
        {
            if (exception == null)
            {
                // A null exception gives an empty string rather than a header with nothing under
                // it.
                return string.Empty;
            }

            var stringBuilder = new StringBuilder();
            var localException = exception;

            stringBuilder.AppendLine("Exception Information:");

            while (localException != null)
            {
                var exceptionType = localException.GetType();
                // Public instance properties of the runtime type are listed, so fields added by
                // derived exception types are reported too.
                var properties =
                    exceptionType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                stringBuilder.AppendLine("    Exception type: " + exceptionType.FullName);
                stringBuilder.AppendLine("    Exception message: " + localException.Message);

                // Indexers are skipped because they need arguments. Message, Data, StackTrace and
                // InnerException are left out here because each is printed in its own section.
                foreach (
                    var property in
                        properties.Where(
                            property =>
                            property.CanRead && property.GetIndexParameters().Length == 0
                            && property.Name != "InnerException" && property.Name != "StackTrace"
                            && property.Name != "Data" && property.Name != "Message"))
                {
                    object value;

                    try
                    {
                        // A getter that throws arrives wrapped in TargetInvocationException, and
                        // its message is printed instead. Other exception types still propagate.
                        value = property.GetValue(localException, null);
                    }
                    catch (TargetInvocationException tie)
                    {
                        value = tie.Message;
                    }

                    // A null value prints as an empty string after the colon.
                    stringBuilder.AppendLine("    " + property.Name + ": " + value);
                }

                if (localException.Data.Count > 0)
                {
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine("Exception Data:");

                    // Keys and values are written with their ToString form, in the dictionary's
                    // enumeration order.
                    foreach (DictionaryEntry de in localException.Data)
                    {
                        stringBuilder.AppendLine("    " + de.Key + ": " + de.Value);
                    }
                }

                // StackTrace is null for an exception that was created but never thrown, so the
                // section is omitted.
                if (localException.StackTrace != null)
                {
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine("Stack Trace:");
                    stringBuilder.AppendLine(localException.StackTrace);
                }

                if (localException.InnerException != null)
                {
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine("Inner Exception:");
                }

                // The loop follows the InnerException chain until it ends at null. Only this
                // single chain is followed, so exceptions nested elsewhere are not listed.
                localException = localException.InnerException;
            }

            return stringBuilder.ToString();
        }
    }
}
