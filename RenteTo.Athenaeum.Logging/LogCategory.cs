namespace RenteTo.Athenaeum.Logging
{
    /// <summary>
    /// Defines categories for <see cref="LogEntry" /> objects.
    /// </summary>
    public enum LogCategory
    {
        /// <summary>
        /// Indicates that there is no category.
        /// </summary>
        None = 0
    }
}
