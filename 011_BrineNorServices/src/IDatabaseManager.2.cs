using BrineNor.Data.Abstractions;
using System;
using System.Threading.Tasks;

namespace BrineNor.Services
{
    /// <summary>
    /// Provides functionality for managing databases and the sources they depend upon.
    /// </summary>
    public interface IDatabaseManager
    {
        #region Events

        /// <summary>
        /// Occurs whenever a database requires a recovery password.
        /// </summary>
        event EventHandler<PasswordEventArgs> PasswordRequest;

        #endregion

        #region Methods

        /// <summary>
        /// Closes the specified database.
        /// </summary>
        /// <param name="database">
        /// Specifies the database to close.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that represents the current operation.
        /// </returns>
        Task CloseAsync(IDatabase database);

        /// <summary>
        /// Creates a database at a specified location.
        /// </summary>
        /// <param name="location">
        /// Specifies a <see cref="Uri"/> that represents the location of the database to create.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/>, that can be used to obtain a new <see cref="IDatabase"/> instance representing the specified location.
        /// </returns>
        Task<IDatabase> CreateAsync(Uri location);

        /// <summary>
        /// Gets a <see cref="Uri"/> that represents the location of a specified database.
        /// </summary>
        /// <param name="database">
        /// Specifies the database.
        /// </param>
        /// <returns>
        /// A <see cref="Uri"/> that represents the location of the specified database, or <c>null</c> if the source was not recognized.
        /// </returns>
        Uri GetLocation(IDatabase database);

        /// <summary>
        /// Gets the source of a specified database.
        /// </summary>
        /// <param name="database">
        /// Specifies the database.
        /// </param>
        /// <returns>
        /// An <see cref="IDataSource"/> that represents the source of the specified database, or <c>null</c> if the source was not recognized.
        /// </returns>
        IDataSource GetSource(IDatabase database);

        /// <summary>
        /// Copies the content of a specified database to a specified document.
        /// </summary>
        /// <param name="source">
        /// Specifies a <see cref="Uri"/> that represents the location of the database from which to import.
        /// </param>
        /// <param name="destination">
        /// Specifies the database to which to import.
        /// </param>
        /// <param name="root">
        /// Specifies the document to which to copy the content of the specified database.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that represents the current operation.
        /// </returns>
        Task ImportAsync(Uri source, IDatabase destination, Document root);

        /// <summary>
        /// Opens a database from a specified location.
        /// </summary>
        /// <param name="location">
        /// Specifies a <see cref="Uri"/> that represents the location from which to open the database.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/>, that can be used to obtain a new <see cref="IDatabase"/> instance representing the specified location.
        /// </returns>
        Task<IDatabase> OpenAsync(Uri location);

        /// <summary>
        /// Sets the recovery password for a specified database.
        /// </summary>
        /// <param name="database">
        /// Specifies the database.
        /// </param>
        /// <param name="password">
        /// Specifies the recovery password to set for the specified database.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that represents the current operation.
        /// </returns>
        Task SetRecoveryPasswordAsync(IDatabase database, string password);

        #endregion
    }
}
