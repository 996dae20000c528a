using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrineNor.Data.Abstractions;
using BrineNor.Data.Abstractions.Schema;
using BrineNor.Data.Core;
using BrineNor.Data.Sqlite;

namespace BrineNor.Services
{
    /// <summary>
    /// Manages the set of database sources, data importers and data extensions.
    /// </summary>
    public class DatabaseManager : IDatabaseManager
    {
        private sealed class DatabaseReference
        {
            public Uri? Location { get; set; }

            public IDataSource? Source { get; set; }
        }

        private readonly Dictionary<IDatabase, DatabaseReference> _databases = new();
        private readonly IEnumerable<IDataExtension> _dataExtensions;
        private readonly IEnumerable<IDataImporter> _dataImporters;
        private readonly IEnumerable<IDataSource> _dataSources;

        /// <summary>
        /// Constructs an instance of <see cref="DatabaseManager"/>
        /// </summary>
        /// <param name="dataSources">The available data sources.</param>
        /// <param name="dataImporters">The available data importers.</param>
        /// <param name="dataExtensions">The available data extensions.</param>
        public DatabaseManager(IEnumerable<IDataSource> dataSources, IEnumerable<IDataImporter> dataImporters, IEnumerable<IDataExtension> dataExtensions)
        {
            _dataSources = dataSources ?? throw new ArgumentNullException(nameof(dataSources));
            _dataImporters = dataImporters ?? throw new ArgumentNullException(nameof(dataImporters));
            _dataExtensions = dataExtensions ?? throw new ArgumentNullException(nameof(dataExtensions));

            // Listen for password requests from data sources.
            foreach (var dataSource in dataSources)
            {
                dataSource.PasswordRequest += (_, e) =>
                {
                    OnPasswordRequest(e);
                };
            }
        }

        /// <inheritdoc/>
        public async Task CloseAsync(IDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            await database.DisposeAsync().ConfigureAwait(false);
            _databases.Remove(database);
        }

        /// <inheritdoc/>
        public async Task<IDatabase> CreateAsync(Uri location)
        {
            // Find the first data source that can create a new database at the specified location.
            foreach (var dataSource in _dataSources)
            {
                if (dataSource.CanCreate(location))
                {
                    // Create the new database.
                    var database = await dataSource.CreateAsync(location).ConfigureAwait(true);
                    try
                    {
                        await database.EnsureSystemDocumentsAsync(true).ConfigureAwait(true);

                        // Apply all the data extension initializers.
                        foreach (var dataExtension in _dataExtensions)
                        {
                            await dataExtension.InitializeDatabaseAsync(database).ConfigureAwait(true);
                        }
                    }
                    catch
                    {
                        await database.DisposeAsync().ConfigureAwait(true);
                        throw;
                    }

                    // Create a reference to the opened database.
                    _databases[database] = new DatabaseReference
                    {
                        Location = location,
                        Source = dataSource
                    };
                    return database;
                }
            }

            throw new InvalidOperationException("A database cannot be created at the specified location.");
        }

        /// <inheritdoc/>
        public Uri? GetLocation(IDatabase database)
        {
            return _databases.TryGetValue(database, out var reference) ? reference.Location : null;
        }

        /// <inheritdoc/>
        public IDataSource? GetSource(IDatabase database)
        {
            return _databases.TryGetValue(database, out var reference) ? reference.Source : null;
        }

        /// <inheritdoc/>
        public async Task ImportAsync(Uri source, IDatabase destination, Document root)
        {
            // Find the first data importer that can import data from the specified location.
            var dataImporter = _dataImporters.FirstOrDefault(i => i.CanImport(source));
            if (dataImporter == null)
            {
                return;
            }

            // Import the data from the source location.
            await dataImporter.ImportAsync(source, destination, root).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<IDatabase> OpenAsync(Uri location)
        {
            // Find the first data source that can open the database at the specified location.
            var dataSource = _dataSources.FirstOrDefault(i => i.CanOpen(location));
            if (dataSource == null)
            {
                throw new InvalidOperationException("A database cannot be opened at the specified location.");
            }

            // Open and prepare the new database.
            var database = await dataSource.OpenAsync(location).ConfigureAwait(true);
            try
            {
                await database.EnsureSystemDocumentsAsync(false).ConfigureAwait(true);

                // Apply all the data extension initializers.
                foreach (var dataExtension in _dataExtensions)
                {
                    await dataExtension.InitializeDatabaseAsync(database).ConfigureAwait(true);
                }
            }
            catch
            {
                await database.DisposeAsync().ConfigureAwait(true);
                throw;
            }

            // Create a reference to the opened database.
            _databases[database] = new DatabaseReference
            {
                Location = location,
                Source = dataSource
            };
            return database;
        }

        /// <inheritdoc/>
        public Task SetRecoveryPasswordAsync(IDatabase database, string password)
        {
            var dataSource = GetSource(database);
            if (dataSource == null)
            {
                throw new InvalidOperationException("Database is not open.");
            }

            return dataSource.SetRecoveryPasswordAsync(database, password);
        }

        /// <summary>
        /// Notifies that a password request was issued by a data source.
        /// </summary>
        public event EventHandler<PasswordEventArgs>? PasswordRequest;

        /// <summary>
        /// See <see cref="PasswordRequest"/>
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPasswordRequest(PasswordEventArgs e)
        {
            PasswordRequest?.Invoke(this, e);
        }
    }
}
