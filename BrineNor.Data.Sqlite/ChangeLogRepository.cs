/*
 * Runs one parameterized SQL statement per public method against the change_log table, which holds
 * at most one row per document, keyed by document_id. Every method first awaits the shared store's
 * InitializeAsync and then builds a command from that store. The write methods rethrow
 * SqliteException as whatever ToDataStoreException returns. The read methods map rows through the
 * private ChangeLogEntity method.
 */
namespace BrineNor.Data.Sqlite;

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using BrineNor.Data.Abstractions.Persistence;

/// <summary>
/// Provides SQL-guarded access to the <c>change_log</c> table,
/// which records the last change to each document.
/// </summary>
public class ChangeLogRepository : IChangeLogRepository
{
    private readonly SqlitePersistentStore store;

    /// <summary>
    /// Internal, so instances are created within this assembly; a null store fails here rather than
    /// on first use.
    /// </summary>
    internal ChangeLogRepository(SqlitePersistentStore store)
    {
        this.store = store ?? throw new ArgumentNullException(nameof(store));
    }

    /// <inheritdoc />
    public async Task<int> DeleteAsync(
        Guid documentId,
        CancellationToken cancellationToken = default)
    {
        // Awaited before any command is created, as in every method, so no statement runs ahead of
        // the store's initialization.
        await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        await using var command = store.CreateCommand();
        command.CommandText =
            "DELETE FROM [change_log] WHERE [document_id] = @document_id;";
        command.Parameters.AddWithValue("@document_id", documentId);

        try
        {
            // Returns the number of rows removed: 0 when the document has no entry, and at most 1,
            // since the ON CONFLICT target in SaveAsync requires document_id to be unique.
            return await command
                .ExecuteNonQueryAsync(cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Microsoft.Data.Sqlite.SqliteException ex)
        {
            // Only SqliteException is translated; cancellation and other exceptions pass through
            // unchanged.
            throw ex.ToDataStoreException();
        }
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<ChangeLogEntity> GetAllAsync(
        [System.Runtime.CompilerServices.EnumeratorCancellation]
        CancellationToken cancellationToken = default)
    {
        await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        // Because this is an iterator, the command stays open until the caller finishes or
        // disposes the enumeration. The EnumeratorCancellation attribute lets a token passed
        // through WithCancellation reach the query.
        await using var command = store.CreateCommand();
        command.CommandText =
            "SELECT [document_id], [operation], [timestamp] FROM [change_log];";

        // The ChangeLogEntity method group serves as the row mapper, so the SELECT column order
        // must match the ordinals it reads.
        await foreach (var entity in command.ExecuteAsyncEnumerable(
            ChangeLogEntity, cancellationToken).ConfigureAwait(false))
        {
            yield return entity;
        }
    }

    /// <inheritdoc />
    public async Task<ChangeLogEntity?> GetAsync(
        Guid documentId,
        CancellationToken cancellationToken = default)
    {
        await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        await using var command = store.CreateCommand();
        command.CommandText =
            "SELECT [document_id], [operation], [timestamp] FROM [change_log] "
          + "WHERE [document_id] = @document_id;";
        command.Parameters.AddWithValue("@document_id", documentId);

        return await command
            .ExecuteSingleAsync(ChangeLogEntity, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<int> InsertAsync(
        Guid documentId,
        int operation,
        long timestamp,
        CancellationToken cancellationToken = default)
    {
        await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        await using var command = store.CreateCommand();
        // This insert has no conflict clause, so a second entry for an existing document violates
        // the uniqueness of document_id and surfaces through the catch below.
        command.CommandText =
            "INSERT INTO [change_log] ([document_id], [operation], [timestamp]) " +
            "VALUES (@document_id, @operation, @timestamp);";
        command.Parameters.AddWithValue("@document_id", documentId);
        command.Parameters.AddWithValue("@operation", operation);
        command.Parameters.AddWithValue("@timestamp", timestamp);

        try
        {
            return await command
                .ExecuteNonQueryAsync(cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Microsoft.Data.Sqlite.SqliteException ex)
        {
            throw ex.ToDataStoreException();
        }
    }

    /// <inheritdoc />
    public async Task<int> SaveAsync(
        Guid documentId,
        int operation,
        long timestamp,
        CancellationToken cancellationToken = default)
    {
        await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        await using var command = store.CreateCommand();
        // Upsert: inserts a new row, or, if document_id already exists, overwrites operation and
        // timestamp with the values proposed for insertion, which SQLite names excluded. For
        // example, saving (D, 2, 500) over (D, 1, 100) leaves (D, 2, 500).
        command.CommandText =
            "INSERT INTO [change_log] ([document_id], [operation], [timestamp])\r\n"
          + "VALUES (@document_id, @operation, @timestamp)\r\n"
          + "ON CONFLICT ([document_id])\r\n"
          + "DO UPDATE SET\r\n"
          + "    [operation] = excluded.[operation],\r\n"
          + "    [timestamp] = excluded.[timestamp];";
        command.Parameters.AddWithValue("@document_id", documentId);
        command.Parameters.AddWithValue("@operation", operation);
        command.Parameters.AddWithValue("@timestamp", timestamp);

        try
        {
            return await command
                .ExecuteNonQueryAsync(cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Microsoft.Data.Sqlite.SqliteException ex)
        {
            throw ex.ToDataStoreException();
        }
    }

    /// <inheritdoc />
    public async Task<int> UpdateAsync(
        Guid documentId,
        int operation,
        long timestamp,
        CancellationToken cancellationToken = default)
    {
        await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        await using var command = store.CreateCommand();
        command.CommandText =
            "UPDATE [change_log] SET [operation] = @operation, [timestamp] = @timestamp "
          + "WHERE [document_id] = @document_id;";
        command.Parameters.AddWithValue("@document_id", documentId);
        command.Parameters.AddWithValue("@operation", operation);
        command.Parameters.AddWithValue("@timestamp", timestamp);

        try
        {
            // Returns 0 when the document has no row; unlike SaveAsync, this never creates one.
            return await command
                .ExecuteNonQueryAsync(cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Microsoft.Data.Sqlite.SqliteException ex)
        {
            throw ex.ToDataStoreException();
        }
    }

    /// <summary>
    /// Reads by ordinal, with 0 as document_id, 1 as operation and 2 as timestamp, matching both
    /// SELECT lists above. Reordering those columns would misassign these typed reads or make them
    /// fail.
    /// </summary>
    private static ChangeLogEntity ChangeLogEntity(DbDataReader reader)
    {
        return new ChangeLogEntity
        {
            DocumentId = reader.GetGuid(0),
            Operation = reader.GetInt32(1),
            Timestamp = reader.GetInt64(2)
        };
    }
}
