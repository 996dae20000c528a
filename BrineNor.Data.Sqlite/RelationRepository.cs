/*
 * Stores and reads directed relations between documents in a SQLite table, where each relation is
 * a triple of source, type and target GUIDs. Every public method first awaits the store's
 * initialization, then creates a command from the shared store, binds the triple as named
 * parameters and runs one SQL statement. Reads stream their rows through the private mapping
 * method. Deletes and inserts return the affected row count and rethrow a SqliteException as the
 * result of ToDataStoreException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BrineNor.Data.Abstractions.Persistence;
using Microsoft.Data.Sqlite;

namespace BrineNor.Data.Sqlite
{
    /// <summary>
    /// Provides SQLite persistence for relations between documents.
    /// </summary>
    public class RelationRepository : IRelationRepository
    {
        /// <summary>
        /// The store is the only source of commands; every method calls InitializeAsync on it
        /// before it calls CreateCommand.
        /// </summary>
        private readonly SqlitePersistentStore store;

        internal RelationRepository(SqlitePersistentStore store)
        {
            this.store = store ?? throw new ArgumentNullException(nameof(store));
        }

        /// <inheritdoc />
        public async Task<int> DeleteAsync(Guid sourceId, Guid typeId, Guid targetId,
            CancellationToken cancellationToken = default)
        {
            // Awaiting initialization first means the command is created only after the store's
            // initialization has completed.
            await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

            var command = store.CreateCommand();
            // Disposing through the ConfigureAwait wrapper releases the command asynchronously
            // when the method exits, without resuming on the caller's context.
            await using var disposer = command.ConfigureAwait(false);

            command.CommandText =
                @"DELETE FROM [relations] WHERE [source_id] = @source_id AND [type_id] = @type_id AND [target_id] = @target_id;";
            command.Parameters.AddWithValue("@source_id", sourceId);
            command.Parameters.AddWithValue("@type_id", typeId);
            command.Parameters.AddWithValue("@target_id", targetId);

            try
            {
                // Returns the number of rows removed, which is 0 when no row matches all three
                // ids.
                return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (SqliteException ex)
            {
                // Only SqliteException is converted; cancellation and other exceptions propagate
                // unchanged.
                throw ex.ToDataStoreException();
            }
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<RelationEntity> GetAllAsync(
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // In an async iterator this runs only when the caller starts enumerating, not when
            // GetAllAsync is called.
            await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

            var command = store.CreateCommand();
            // The command stays open for the whole enumeration and is disposed when it finishes or
            // when the consumer disposes the enumerator early.
            await using var disposer = command.ConfigureAwait(false);

            command.CommandText = @"SELECT [source_id], [type_id], [target_id] FROM [relations];";

            // With EnumeratorCancellation, a token supplied through WithCancellation on the
            // returned sequence also reaches this loop.
            await foreach (var entity in command.ExecuteAsyncEnumerable(RelationEntity, cancellationToken)
                .ConfigureAwait(false))
            {
                yield return entity;
            }
        }

        /// <inheritdoc />
        public async Task<RelationEntity> GetAsync(Guid sourceId, Guid typeId, Guid targetId,
            CancellationToken cancellationToken = default)
        {
            await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

            var command = store.CreateCommand();
            await using var disposer = command.ConfigureAwait(false);

            command.CommandText =
                @"SELECT [source_id], [type_id], [target_id] FROM [relations] WHERE [source_id] = @source_id AND [type_id] = @type_id AND [target_id] = @target_id;";

            command.Parameters.AddWithValue("@source_id", sourceId);
            command.Parameters.AddWithValue("@type_id", typeId);
            command.Parameters.AddWithValue("@target_id", targetId);

            return await command.ExecuteSingleAsync(RelationEntity, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<RelationEntity> GetForDocumentAsync(Guid documentId,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

            var command = store.CreateCommand();
            await using var disposer = command.ConfigureAwait(false);

            command.CommandText =
                @"SELECT [source_id], [type_id], [target_id] FROM [relations] WHERE [source_id] = @document_id OR [target_id] = @document_id;";
            command.Parameters.AddWithValue("@document_id", documentId);

            // Unlike the delete and insert methods, SqliteException from this query is not
            // converted.
            await foreach (var entity in command.ExecuteAsyncEnumerable(RelationEntity, cancellationToken)
                .ConfigureAwait(false))
            {
                yield return entity;
            }
        }

        /// <inheritdoc />
        public async Task<int> InsertAsync(Guid sourceId, Guid typeId, Guid targetId,
            CancellationToken cancellationToken = default)
        {
            await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

            var command = store.CreateCommand();
            await using var disposer = command.ConfigureAwait(false);

            command.CommandText =
                @"INSERT INTO [relations] ([source_id], [type_id], [target_id]) VALUES (@source_id, @type_id, @target_id);";
            command.Parameters.AddWithValue("@source_id", sourceId);
            command.Parameters.AddWithValue("@type_id", typeId);
            command.Parameters.AddWithValue("@target_id", targetId);

            try
            {
                // Returns the number of rows inserted, normally 1 for this single VALUES row.
                return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (SqliteException ex)
            {
                throw ex.ToDataStoreException();
            }
        }

        /// <summary>
        /// Columns are read by position, so each SELECT must keep the order source_id, type_id,
        /// target_id. If the order changes, the ids are assigned to the wrong properties without
        /// any error.
        /// </summary>
        private static RelationEntity RelationEntity(System.Data.Common.DbDataReader reader)
        {
            return new RelationEntity
            {
                SourceId = reader.GetGuid(0),
                TypeId = reader.GetGuid(1),
                TargetId = reader.GetGuid(2),
            };
        }
    }
}
