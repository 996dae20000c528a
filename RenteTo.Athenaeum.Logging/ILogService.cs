namespace RenteTo.Athenaeum.Logging
{
    using System;

    /// <summary>
    /// Defines a service that handles directing log writes to registered log writers.
    /// </summary>
    public interface ILogService : ILogWriter, IDisposable
    {
        /// <summary>
        /// Registers the specified log writer with the log service using the specified severity and category filters.
        /// </summary>
        /// <param name="writer">The log writer to register.</param>
        /// <param name="severity">The severity filter for the registered log writer.</param>
        /// <param name="category">The category filter for the registered log writer.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        void Register(ILogWriter writer, Enum severity, Enum category);

        /// <summary>
        /// Unregisters the specified log writer with the log service.
        /// </summary>
        /// <param name="writer">The log writer to unregister.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is null.</exception>
        void Unregister(ILogWriter writer);
    }
}
