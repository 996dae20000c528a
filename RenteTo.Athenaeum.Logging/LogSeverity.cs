namespace RenteTo.Athenaeum.Logging
{
    /// <summary>
    /// Defines severities for <see cref="LogEntry" /> objects.
    /// </summary>
    public enum LogSeverity
    {
        /// <summary>
        /// Specifies that the log entries are informational.
        /// </summary>
        Information = 0, 

        /// <summary>
        /// Specifies that the log entries are warnings.
        /// </summary>
        Warning = 1, 

        /// <summary>
        /// Specifies that the log entries are errors.
        /// </summary>
        Error = 2
    }
}
