using BrineNor.Data.Abstractions;
using BrineNor.Data.Abstractions.Persistence;
using Microsoft.Data.Sqlite;
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace BrineNor.Data.Sqlite
{
    /// <summary>
    /// Represents a SQLite database store.
    /// </summary>
    public class SqlitePersistentStore : IPersistentStore
    {
        /// <summary>
        /// Semaphore used to ensure thread safety during critical operations.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// SQLite database connection.
        /// </summary>
        private readonly SqliteConnection connection;

        /// <summary>
        /// Indicates whether to leave the SQLite connection open after disposing the SqlitePersistentStore object.
        /// </summary>
        private readonly bool leaveOpen;

        /// <summary>
        /// Reference count for transactions.
        /// </summary>
        private int transactionReferenceCount;

        /// <summary>
        /// The SQLite transaction.
        /// </summary>
        private SqliteTransaction transaction;

        /// <summary>
        /// Flag indicating whether the store has been disposed.
        /// </summary>
        private int disposed;

        /// <summary>
        /// Flag indicating whether the store has been initialized.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Constructs a new SqlitePersistentStore instance using the specified connection string.
        /// </summary>
        /// <param name="connectionString">The connection string for establishing a SQLite connection.</param>
        public SqlitePersistentStore(string connectionString) : this(new SqliteConnection(connectionString), false) { }

        /// <summary>
        /// Constructs a new SqlitePersistentStore instance using the specified SqliteConnection.
        /// </summary>
        /// <param name="connection">The SqliteConnection instance to use.</param>
        /// <param name="leaveOpen">Indicates whether to leave the connection open after the object is disposed.</param>
        /// <exception cref="ArgumentNullException">Connection is null.</exception>
        public SqlitePersistentStore(SqliteConnection connection, bool leaveOpen = false)
        {
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
            this.leaveOpen = leaveOpen;

            // Each repository is given the store itself rather than the connection.
            Documents = new DocumentRepository(this);
            Relations = new RelationRepository(this);
            Hashes = new HashRepository(this);
            ChangeLog = new ChangeLogRepository(this);
            Configuration = new ConfigurationRepository(this);
        }

        /// <summary>
        /// Finalizes the SqlitePersistentStore instance.
        /// </summary>
        ~SqlitePersistentStore()
        {
            // False keeps the finalizer away from the connection, transaction and semaphore, which
            // may already be finalized. Only the disposed flag gets set.
            Dispose(false);
        }

        /// <inheritdoc />
        public IChangeLogRepository ChangeLog { get; }

        /// <inheritdoc />
        public IConfigurationRepository Configuration { get; set; }

        /// <inheritdoc />
        public IDocumentRepository Documents { get; }

        /// <inheritdoc />
        public IHashRepository Hashes { get; }

        /// <inheritdoc />
        public IRelationRepository Relations { get; }

        /// <inheritdoc />
        public async Task BeginTransactionAsync(CancellationToken cancellationToken = default)
        {
            // Initialization comes first so the connection is open and the schema exists before a
            // transaction starts on it.
            await InitializeAsync(cancellationToken).ConfigureAwait(false);

            // If this is the first call to the method, begin the transaction
            if (Interlocked.Increment(ref transactionReferenceCount) == 1)
                transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task CommitTransactionAsync(CancellationToken cancellationToken = default)
        {
            // Calls must pair with BeginTransactionAsync. Inner commits and rollbacks only
            // decrement, so Begin, Begin, Rollback, Commit commits all the work at the final
            // Commit.
            await InitializeAsync(cancellationToken).ConfigureAwait(false);

            // If this is the last call to the method, commit the transaction, otherwise do nothing
            if (Interlocked.Decrement(ref transactionReferenceCount) == 0)
            {
                await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
                await transaction.DisposeAsync().ConfigureAwait(false);

                // Unset transaction after commit
                transaction = null;
            }
        }

        /// <summary>
        /// Disposes the SqlitePersistentStore instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // This comes after the resources are released, so the finalizer does not run on an
            // already disposed store.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the SqlitePersistentStore instance asynchronously.
        /// </summary>
        /// <returns>A ValueTask representing the asynchronous operation.</returns>
        public async ValueTask DisposeAsync()
        {
            // DisposeAsyncCore sets the disposed flag, so the following Dispose(false) returns at
            // once.
            await DisposeAsyncCore().ConfigureAwait(false);
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        public async Task RollbackTransactionAsync(CancellationToken cancellationToken = default)
        {
            await InitializeAsync(cancellationToken).ConfigureAwait(false);

            // If this is the last call to the method, rollback the transaction, otherwise do nothing.
            // A BeginTransactionAsync that threw before its transaction started leaves none to roll back.
            if (Interlocked.Decrement(ref transactionReferenceCount) == 0 && transaction is not null)
            {
                await transaction.RollbackAsync(cancellationToken).ConfigureAwait(false);
                await transaction.DisposeAsync().ConfigureAwait(false);

                // Unset transaction after rollback
                transaction = null;
            }
        }

        /// <summary>
        /// Creates a new SqliteCommand instance.
        /// </summary>
        /// <returns>A new SqliteCommand instance.</returns>
        internal SqliteCommand CreateCommand()
        {
            // The command is bound to whatever transaction is current when it is created, or null
            // outside one. Creating it before BeginTransactionAsync leaves it unbound.
            SqliteCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            return command;
        }

        /// <summary>
        /// Initializes the SqlitePersistentStore instance.
        /// </summary>
        /// <param name="cancellationToken">An optional cancellation token.</param>
        internal async Task InitializeAsync(CancellationToken cancellationToken = default)
        {
            // Avoid initializing multiple times
            if (initialized)
                return;

            // If the semaphore has been disposed, initialization is skipped silently and
            // initialized stays false.
            try
            {
                await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (ObjectDisposedException)
            {
                // Avoid initializing after disposal
                return;
            }

            try
            {
                // Check again after acquiring the semaphore; returning here still releases it
                if (initialized)
                    return;

                // Check if the database is in memory, if not make sure the directory exists
                if (connection.State != ConnectionState.Open)
                {
                    // The data source is only inspected when the connection is not yet open. A
                    // connection the caller already opened is used as is.
                    string dataSource = new SqliteConnectionStringBuilder(connection.ConnectionString).DataSource;

                    // An in-memory database has no file, so no folder is needed. The name is
                    // compared without regard to case.
                    if (!string.Equals(dataSource, ":memory:", StringComparison.OrdinalIgnoreCase))
                    {
                        string directory = Path.GetDirectoryName(dataSource);

                        // A bare file name yields an empty directory, so nothing is created. For
                        // example, "data/store.db" creates "data", while "store.db" creates
                        // nothing.
                        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                            Directory.CreateDirectory(directory);
                    }

                    // Open the connection as the Connection is not already open
                    await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                }

                // Create the database schema
                await SqliteSchema.InitializeAsync(connection, cancellationToken).ConfigureAwait(false);

                // This is set only after the schema step succeeds, so a failed attempt is retried
                // on the next call.
                initialized = true;
            }
            // Handle errors
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is SqliteException)
            {
                // Only I/O, access and SQLite failures are wrapped. Cancellation and other
                // exceptions propagate as they are.
                throw new DatabaseException(DatabaseError.Other, "An error occurred while initializing the database.", ex);
            }
            finally
            {
                try
                {
                    // The release sits in finally so a failed or cancelled attempt does not block
                    // later callers.
                    semaphore.Release();
                }
                catch (ObjectDisposedException)
                {
                    // Avoid exception when semaphore is already disposed
                }
            }
        }


        /// <summary>
        /// Disposes the SqlitePersistentStore instance.
        /// </summary>
        /// <param name="disposing">Indicates whether the method is called from the Dispose method (true) or the finalizer (false).</param>
        protected virtual void Dispose(bool disposing)
        {
            // Avoid disposing multiple times
            if (Interlocked.Exchange(ref disposed, 1) == 1)
                return;

            if (disposing)
            {
                // Dispose managed resources
                transaction?.Dispose();

                // With leaveOpen the caller owns the connection, and its state is left untouched.
                if (!leaveOpen)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();

                    connection.Dispose();
                }

                // The semaphore is disposed whatever leaveOpen says. After that, InitializeAsync
                // on a store that was never initialized returns without opening anything.
                semaphore.Dispose();
            }
        }

        /// <summary>
        /// Asynchronously disposes the resources used by the SqlitePersistentStore instance.
        /// </summary>
        /// <returns>A task representing the asynchronous dispose operation.</returns>
        protected virtual async ValueTask DisposeAsyncCore()
        {
            // Avoid disposing multiple times
            if (Interlocked.Exchange(ref disposed, 1) == 1)
                return;

            // Dispose managed resources
            if (transaction is not null)
                await transaction.DisposeAsync().ConfigureAwait(false);

            // With leaveOpen the caller owns the connection, and its state is left untouched.
            if (!leaveOpen)
            {
                if (connection.State == ConnectionState.Open)
                    await connection.CloseAsync().ConfigureAwait(false);

                await connection.DisposeAsync().ConfigureAwait(false);
            }

            semaphore.Dispose();
        }
    }
}
