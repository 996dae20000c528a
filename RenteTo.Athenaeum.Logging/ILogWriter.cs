namespace RenteTo.Athenaeum.Logging
{
    /// <summary>
    /// Provides a mechanism for writing log entries.
    /// </summary>
    public interface ILogWriter
    {
        /// <summary>
        /// Writes a log entry.
        /// </summary>
        /// <param name="entry">The log entry to write.</param>
        void Write(LogEntry entry);
    }
}
