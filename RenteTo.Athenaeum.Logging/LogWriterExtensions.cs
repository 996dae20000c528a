namespace RenteTo.Athenaeum.Logging
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Provides extensions methods for the <see cref="ILogWriter" /> interface that make it easier to use.
    /// </summary>
    public static class LogWriterExtensions
    {
        /// <summary>
        /// Writes an entry to the log using the specified date time, severity, category, and exception.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="category">The category of the log entry.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null or
        /// <paramref name="exception" /> is null.</exception>
        public static void Write(
            this ILogWriter writer, 
            DateTime dateTime, 
            Enum severity, 
            Enum category, 
            Exception exception)
        {
            // Null is rejected explicitly because an extension method can be invoked on a null
            // reference without failing first.
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The message is taken from exception.Message, so a null exception cannot be logged
            // through this overload.
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            // The caller's timestamp is passed through unchanged. It is neither converted to UTC
            // nor checked.
            writer.Write(new LogEntry(dateTime, severity, category, exception, exception.Message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified date time, severity, category, exception, format, and
        /// formatting arguments.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="category">The category of the log entry.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        /// <exception cref="System.FormatException"><paramref name="format" /> is invalid or the index of a format item
        /// is less than zero or greater than or equal to the length of the <paramref name="args" /> array.</exception>
        public static void Write(
            this ILogWriter writer, 
            DateTime dateTime, 
            Enum severity, 
            Enum category, 
            Exception exception, 
            string format, 
            object[] args)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The message is formatted with the invariant culture, so numbers and dates in args
            // look the same on every machine. A null format or args throws ArgumentNullException
            // from string.Format. Formatting happens before Write is called.
            writer.Write(
                new LogEntry(
                    dateTime, severity, category, exception, string.Format(CultureInfo.InvariantCulture, format, args)));
        }

        /// <summary>
        /// Writes an entry to the log using the specified date time, severity, category, exception, and message.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="category">The category of the log entry.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <param name="message">The message of the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        public static void Write(
            this ILogWriter writer, 
            DateTime dateTime, 
            Enum severity, 
            Enum category, 
            Exception exception, 
            string message)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The exception may be null here, and the message is used as given.
            writer.Write(new LogEntry(dateTime, severity, category, exception, message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified date time, severity, category, format, and formatting
        /// arguments.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="category">The category of the log entry.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        /// <exception cref="System.FormatException"><paramref name="format" /> is invalid or the index of a format item
        /// is less than zero or greater than or equal to the length of the <paramref name="args" /> array.</exception>
        public static void Write(
            this ILogWriter writer, 
            DateTime dateTime, 
            Enum severity, 
            Enum category, 
            string format, 
            object[] args)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // No exception is attached. FileLogWriter then omits the detail block.
            writer.Write(
                new LogEntry(dateTime, severity, category, null, string.Format(CultureInfo.InvariantCulture, format, args)));
        }

        /// <summary>
        /// Writes an entry to the log using the specified date time, severity, category, and message.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="category">The category of the log entry.</param>
        /// <param name="message">The message of the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        public static void Write(
            this ILogWriter writer, 
            DateTime dateTime, 
            Enum severity, 
            Enum category, 
            string message)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Category and severity pass through as given, and null is allowed for both.
            writer.Write(new LogEntry(dateTime, severity, category, null, message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified date time, severity, and exception.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null or
        /// <paramref name="exception" /> is null.</exception>
        public static void Write(this ILogWriter writer, DateTime dateTime, Enum severity, Exception exception)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The message comes from exception.Message, so null is rejected.
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            // Overloads without a category always use LogCategory.None.
            writer.Write(new LogEntry(dateTime, severity, LogCategory.None, exception, exception.Message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified date time, severity, exception, format, and formatting
        /// arguments.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        /// <exception cref="System.FormatException"><paramref name="format" /> is invalid or the index of a format item
        /// is less than zero or greater than or equal to the length of the <paramref name="args" /> array.</exception>
        public static void Write(
            this ILogWriter writer, 
            DateTime dateTime, 
            Enum severity, 
            Exception exception, 
            string format, 
            object[] args)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Invariant-culture formatting runs before the entry exists, so a bad format throws
            // before anything reaches the writer.
            writer.Write(
                new LogEntry(
                    dateTime,
                    severity,
                    LogCategory.None,
                    exception,
                    string.Format(CultureInfo.InvariantCulture, format, args)));
        }

        /// <summary>
        /// Writes an entry to the log using the specified date time, severity, exception, and message.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <param name="message">The message of the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        public static void Write(
            this ILogWriter writer, 
            DateTime dateTime, 
            Enum severity, 
            Exception exception, 
            string message)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The exception may be null, and the category defaults to LogCategory.None.
            writer.Write(new LogEntry(dateTime, severity, LogCategory.None, exception, message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified date time, severity, format, and formatting arguments.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        /// <exception cref="System.FormatException"><paramref name="format" /> is invalid or the index of a format item
        /// is less than zero or greater than or equal to the length of the <paramref name="args" /> array.</exception>
        public static void Write(this ILogWriter writer, DateTime dateTime, Enum severity, string format, object[] args)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // There is no exception and no category. Only severity and message come from the
            // caller.
            writer.Write(
                new LogEntry(
                    dateTime, severity, LogCategory.None, null, string.Format(CultureInfo.InvariantCulture, format, args)));
        }

        /// <summary>
        /// Writes an entry to the log using the specified date time, severity, and message.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="message">The message of the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        public static void Write(this ILogWriter writer, DateTime dateTime, Enum severity, string message)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The category defaults to LogCategory.None, and there is no exception.
            writer.Write(new LogEntry(dateTime, severity, LogCategory.None, null, message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified date time and exception.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null or
        /// <paramref name="exception" /> is null.</exception>
        public static void Write(this ILogWriter writer, DateTime dateTime, Exception exception)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The message comes from exception.Message, so null is rejected.
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            // Overloads taking an exception but no severity always log at LogSeverity.Error.
            writer.Write(new LogEntry(dateTime, LogSeverity.Error, LogCategory.None, exception, exception.Message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified date time, exception, format, and formatting arguments.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        /// <exception cref="System.FormatException"><paramref name="format" /> is invalid or the index of a format item
        /// is less than zero or greater than or equal to the length of the <paramref name="args" /> array.</exception>
        public static void Write(
            this ILogWriter writer, 
            DateTime dateTime, 
            Exception exception, 
            string format, 
            object[] args)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Severity is Error even when the exception is null, because it depends on the
            // overload and not on the argument.
            writer.Write(
                new LogEntry(
                    dateTime,
                    LogSeverity.Error,
                    LogCategory.None,
                    exception,
                    string.Format(CultureInfo.InvariantCulture, format, args)));
        }

        /// <summary>
        /// Writes an entry to the log using the specified date time, exception, and message.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <param name="message">The message of the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        public static void Write(
            this ILogWriter writer, 
            DateTime dateTime, 
            Exception exception, 
            string message)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Error severity and no category are fixed here. The message is taken as given.
            writer.Write(new LogEntry(dateTime, LogSeverity.Error, LogCategory.None, exception, message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified date time, format, and formatting arguments.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        /// <exception cref="System.FormatException"><paramref name="format" /> is invalid or the index of a format item
        /// is less than zero or greater than or equal to the length of the <paramref name="args" /> array.</exception>
        public static void Write(this ILogWriter writer, DateTime dateTime, string format, object[] args)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Overloads with neither an exception nor a severity log at LogSeverity.Information.
            writer.Write(
                new LogEntry(
                    dateTime,
                    LogSeverity.Information,
                    LogCategory.None,
                    null,
                    string.Format(CultureInfo.InvariantCulture, format, args)));
        }

        /// <summary>
        /// Writes an entry to the log using the specified date time and message.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="dateTime">The date and time the log entry was made.</param>
        /// <param name="message">The message of the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        public static void Write(this ILogWriter writer, DateTime dateTime, string message)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Information severity and no category are fixed. The timestamp comes from the caller.
            writer.Write(new LogEntry(dateTime, LogSeverity.Information, LogCategory.None, null, message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified severity, category, and exception.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="category">The category of the log entry.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null or
        /// <paramref name="exception" /> is null.</exception>
        public static void Write(this ILogWriter writer, Enum severity, Enum category, Exception exception)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The message is read from exception.Message, so null is rejected.
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            // From here on the timestamp comes from TimeProvider.Current, so tests can replace the
            // clock. It is UTC under the default provider.
            writer.Write(new LogEntry(TimeProvider.Current.UtcNow, severity, category, exception, exception.Message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified severity, category, exception, format, and formatting
        /// arguments.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="category">The category of the log entry.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        /// <exception cref="System.FormatException"><paramref name="format" /> is invalid or the index of a format item
        /// is less than zero or greater than or equal to the length of the <paramref name="args" /> array.</exception>
        public static void Write(
            this ILogWriter writer, 
            Enum severity, 
            Enum category, 
            Exception exception, 
            string format, 
            object[] args)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The time is read before the message is formatted. A format error therefore still
            // throws, and no entry is written.
            writer.Write(
                new LogEntry(
                    TimeProvider.Current.UtcNow,
                    severity,
                    category,
                    exception,
                    string.Format(CultureInfo.InvariantCulture, format, args)));
        }

        /// <summary>
        /// Writes an entry to the log using the specified severity, category, exception, and message.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="category">The category of the log entry.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <param name="message">The message of the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        public static void Write(
            this ILogWriter writer, 
            Enum severity, 
            Enum category, 
            Exception exception, 
            string message)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The timestamp comes from TimeProvider.Current, and the exception may be null.
            writer.Write(new LogEntry(TimeProvider.Current.UtcNow, severity, category, exception, message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified severity, category, format, and formatting
        /// arguments.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="category">The category of the log entry.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        /// <exception cref="System.FormatException"><paramref name="format" /> is invalid or the index of a format item
        /// is less than zero or greater than or equal to the length of the <paramref name="args" /> array.</exception>
        public static void Write(
            this ILogWriter writer, 
            Enum severity, 
            Enum category, 
            string format, 
            object[] args)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // This uses the provider's time, an invariant-culture message and no exception.
            writer.Write(
                new LogEntry(
                    TimeProvider.Current.UtcNow,
                    severity,
                    category,
                    null,
                    string.Format(CultureInfo.InvariantCulture, format, args)));
        }

        /// <summary>
        /// Writes an entry to the log using the specified severity, category, and message.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="category">The category of the log entry.</param>
        /// <param name="message">The message of the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        public static void Write(this ILogWriter writer, Enum severity, Enum category, string message)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // This uses the provider's time with the caller's severity and category.
            writer.Write(new LogEntry(TimeProvider.Current.UtcNow, severity, category, null, message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified severity and exception.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null or
        /// <paramref name="exception" /> is null.</exception>
        public static void Write(this ILogWriter writer, Enum severity, Exception exception)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The message is read from exception.Message, so null is rejected.
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            // The provider's time is used, with LogCategory.None.
            writer.Write(
                new LogEntry(TimeProvider.Current.UtcNow, severity, LogCategory.None, exception, exception.Message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified severity, exception, format, and formatting arguments.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        /// <exception cref="System.FormatException"><paramref name="format" /> is invalid or the index of a format item
        /// is less than zero or greater than or equal to the length of the <paramref name="args" /> array.</exception>
        public static void Write(this ILogWriter writer, Enum severity, Exception exception, string format, object[] args)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // This uses the provider's time and LogCategory.None, and a null exception is allowed.
            writer.Write(
                new LogEntry(
                    TimeProvider.Current.UtcNow,
                    severity,
                    LogCategory.None,
                    exception,
                    string.Format(CultureInfo.InvariantCulture, format, args)));
        }

        /// <summary>
        /// Writes an entry to the log using the specified severity, exception, and message.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <param name="message">The message of the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        public static void Write(this ILogWriter writer, Enum severity, Exception exception, string message)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // This uses the provider's time and LogCategory.None, and the message is used as
            // given.
            writer.Write(new LogEntry(TimeProvider.Current.UtcNow, severity, LogCategory.None, exception, message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified severity, format, and formatting arguments.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        /// <exception cref="System.FormatException"><paramref name="format" /> is invalid or the index of a format item
        /// is less than zero or greater than or equal to the length of the <paramref name="args" /> array.</exception>
        public static void Write(this ILogWriter writer, Enum severity, string format, object[] args)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // This uses the provider's time and LogCategory.None with no exception.
            writer.Write(
                new LogEntry(
                    TimeProvider.Current.UtcNow,
                    severity,
                    LogCategory.None,
                    null,
                    string.Format(CultureInfo.InvariantCulture, format, args)));
        }

        /// <summary>
        /// Writes an entry to the log using the specified severity and message.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="severity">The severity of the log entry.</param>
        /// <param name="message">The message of the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        public static void Write(this ILogWriter writer, Enum severity, string message)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // This uses the provider's time and LogCategory.None with no exception.
            writer.Write(new LogEntry(TimeProvider.Current.UtcNow, severity, LogCategory.None, null, message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified exception.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null or
        /// <paramref name="exception" /> is null.</exception>
        public static void Write(this ILogWriter writer, Exception exception)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The message comes from exception.Message, so null is rejected.
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            // Every field except the exception is defaulted: provider time, Error severity and
            // LogCategory.None.
            writer.Write(
                new LogEntry(TimeProvider.Current.UtcNow, LogSeverity.Error, LogCategory.None, exception, exception.Message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified exception, format, and formatting arguments.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        /// <exception cref="System.FormatException"><paramref name="format" /> is invalid or the index of a format item
        /// is less than zero or greater than or equal to the length of the <paramref name="args" /> array.</exception>
        public static void Write(this ILogWriter writer, Exception exception, string format, object[] args)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Severity is Error even when the exception is null.
            writer.Write(
                new LogEntry(
                    TimeProvider.Current.UtcNow,
                    LogSeverity.Error,
                    LogCategory.None,
                    exception,
                    string.Format(CultureInfo.InvariantCulture, format, args)));
        }

        /// <summary>
        /// Writes an entry to the log using the specified exception and message.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="exception">The error information for the log entry.</param>
        /// <param name="message">The message of the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        public static void Write(this ILogWriter writer, Exception exception, string message)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // This uses the provider's time, Error severity and LogCategory.None.
            writer.Write(new LogEntry(TimeProvider.Current.UtcNow, LogSeverity.Error, LogCategory.None, exception, message));
        }

        /// <summary>
        /// Writes an entry to the log using the specified format and formatting arguments.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        /// <exception cref="System.FormatException"><paramref name="format" /> is invalid or the index of a format item
        /// is less than zero or greater than or equal to the length of the <paramref name="args" /> array.</exception>
        public static void Write(this ILogWriter writer, string format, object[] args)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // This uses the provider's time, Information severity, no category and no exception.
            writer.Write(
                new LogEntry(
                    TimeProvider.Current.UtcNow,
                    LogSeverity.Information,
                    LogCategory.None,
                    null,
                    string.Format(CultureInfo.InvariantCulture, format, args)));
        }

        /// <summary>
        /// Writes an entry to the log using the specified message.
        /// </summary>
        /// <param name="writer">The log writer the entries are written to.</param>
        /// <param name="message">The message of the log entry.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        public static void Write(this ILogWriter writer, string message)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // This is the shortest form. Everything except the message is defaulted: provider
            // time, Information severity and LogCategory.None.
            writer.Write(new LogEntry(TimeProvider.Current.UtcNow, LogSeverity.Information, LogCategory.None, null, message));
        }
    }
}
