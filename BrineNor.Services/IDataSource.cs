using System;
using System.Threading.Tasks;
using BrineNor.Data.Abstractions;

namespace BrineNor.Services
{
    /// <summary>
    /// Defines an interface for data source factories.
    /// </summary>
    public interface IDataSource
    {
        /// <summary>
        /// Raised when a password is required to access the file.
        /// </summary>
        event EventHandler<PasswordEventArgs> PasswordRequest;

        /// <summary>
        /// Determines whether a database can be created at the specified location.
        /// </summary>
        /// <param name="location">The location to find the database at.</param>
        /// <returns>The result of the operation.</returns>
        bool CanCreate(Uri location);

        /// <summary>
        /// Determines whether a database can be opened at the specified location.
        /// </summary>
        /// <param name="location">The location to find the database at.</param>
        /// <returns>The result of the operation.</returns>
        bool CanOpen(Uri location);

        /// <summary>
        /// Creates a new database at the specified location.
        /// </summary>
        /// <param name="location">The location of the database file.</param>
        /// <returns>The newly created database.</returns>
        Task<IDatabase> CreateAsync(Uri location);

        /// <summary>
        /// Opens a database from the specified location.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        Task<IDatabase> OpenAsync(Uri location);

        /// <summary>
        /// Sets the recovery password for the specified database.
        /// </summary>
        /// <param name="database"></param>
        /// <param name="password"></param>
        Task SetRecoveryPasswordAsync(IDatabase database, string password);
    }
}
