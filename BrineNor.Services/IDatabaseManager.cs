using System;
using System.Threading.Tasks;
using BrineNor.Data.Abstractions;

namespace BrineNor.Services
{
    /// <summary>
    /// Provides an interface for creating, opening and tracking databases of the supported source types.
    /// </summary>
    public interface IDatabaseManager
    {
        /// <summary>
        /// Raised when a password is required to continue a database operation.
        /// </summary>
        event EventHandler<PasswordEventArgs>? PasswordRequest;

        /// <summary>
        /// Closes the database.
        /// </summary>
        /// <param name="database">The database to close.</param>
        Task CloseAsync(IDatabase database);

        /// <summary>
        /// Creates a new database at the specified location.
        /// </summary>
        /// <param name="location">The location of the database file.</param>
        /// <returns>Awaitable.</returns>
        Task<IDatabase> CreateAsync(Uri location);

        /// <summary>
        /// Gets the location of an open database.
        /// </summary>
        Uri? GetLocation(IDatabase database);

        /// <summary>
        /// Gets the data source that was used to load the specified <paramref name="database"/>.
        /// </summary>
        /// <param name="database">The source database.</param>
        /// <returns>The data source, or null if the database is not open.</returns>
        IDataSource? GetSource(IDatabase database);

        /// <summary>
        /// Imports data from the source into the specified destination database.
        /// </summary>
        /// <param name="source">An <see cref="Uri"/> pointing to a data source.</param>
        /// <param name="destination">An <see cref="IDatabase"/> target.</param>
        /// <param name="destinationRoot"></param>
        Task ImportAsync(Uri source, IDatabase destination, Document destinationRoot);

        /// <summary>
        /// Opens a database file with the specified source type.
        /// </summary>
        /// <param name="location">The path to the database file.</param>
        Task<IDatabase> OpenAsync(Uri location);

        /// <summary>
        /// Sets the recovery password for the specified database.
        /// </summary>
        /// <param name="database">The open database.</param>
        /// <param name="password">The password used to protect the database key.</param>
        Task SetRecoveryPasswordAsync(IDatabase database, string password);
    }
}
