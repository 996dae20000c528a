/*
 * Reads and writes rows of the documents table using commands created by the store, with every
 * value bound as a parameter. Each method first awaits store.InitializeAsync, then builds, runs
 * and disposes one command. Readers map rows through DocumentEntity, whose ordinals follow
 * Columns. The write methods turn a SqliteException into the exception that ToDataStoreException
 * returns, while the reads let it pass unchanged. GetWithHashesAsync builds its SQL at run time,
 * but only generated parameter names such as @hash0 and @hash1 go into the text, never the values.
 */
namespace BrineNor.Data.Sqlite;

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrineNor.Data.Abstractions.Persistence;
using Microsoft.Data.Sqlite;

/// <summary>
/// Provides SQL-guarded access to the <c>documents</c> table.
/// </summary>
public class DocumentRepository : IDocumentRepository
{
    /// <summary>
    /// This order fixes the reader ordinals 0 to 4 in DocumentEntity and the insert's column list,
    /// so a query that spells out its own columns, as the join does, must keep it.
    /// </summary>
    private const string Columns = "[id], [type_id], [content], [created_at], [updated_at]";

    /// <summary>
    /// The store that every command comes from; the repository keeps no other state.
    /// </summary>
    private readonly SqlitePersistentStore store;

    internal DocumentRepository(SqlitePersistentStore store)
    {
        // A null store fails here rather than at the first query.
        this.store = store ?? throw new ArgumentNullException(nameof(store));
    }

    /// <inheritdoc />
    public async Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        await using var command = store.CreateCommand();
        command.CommandText = "DELETE FROM [documents] WHERE [id] = @id;";
        command.Parameters.AddWithValue("@id", id);

        try
        {
            // Returns the number of rows deleted, which is 0 when no document has the id.
            return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (SqliteException ex)
        {
            // Only SqliteException is translated; any other exception, such as a cancellation,
            // passes through unchanged.
            throw ex.ToDataStoreException();
        }
    }

    /// <inheritdoc />
    public async Task<DocumentEntity?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        await using var command = store.CreateCommand();
        command.CommandText = $"SELECT {Columns} FROM [documents] WHERE [id] = @id;";
        command.Parameters.AddWithValue("@id", id);

        // Only the id selects the row and the type is not checked, unlike in GetByTypeAndIdAsync.
        return await command.ExecuteSingleAsync(DocumentEntity, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<DocumentEntity?> GetByTypeAndIdAsync(Guid typeId, Guid id, CancellationToken cancellationToken = default)
    {
        await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        await using var command = store.CreateCommand();
        // Both conditions must hold, so a document stored under another type gives no result.
        command.CommandText = $"SELECT {Columns} FROM [documents] WHERE [type_id] = @type_id AND [id] = @id;";
        command.Parameters.AddWithValue("@type_id", typeId);
        command.Parameters.AddWithValue("@id", id);

        return await command.ExecuteSingleAsync(DocumentEntity, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<DocumentEntity> GetTargetsWithRelationType(Guid sourceId, Guid relationTypeId,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        await using var command = store.CreateCommand();
        // The columns are qualified with [d] because [relations] also has [type_id]. Rows come
        // back ordered by target id.
        command.CommandText =
            "SELECT [d].[id], [d].[type_id], [d].[content], [d].[created_at], [d].[updated_at] FROM [documents] AS [d] "
          + "INNER JOIN [relations] AS [r] ON [r].[target_id] = [d].[id] "
          + "WHERE [r].[source_id] = @source_id AND [r].[type_id] = @type_id ORDER BY [d].[id];";
        command.Parameters.AddWithValue("@source_id", sourceId);
        command.Parameters.AddWithValue("@type_id", relationTypeId);

        // Rows are yielded while the reader is open, so the command stays alive until the caller
        // finishes or abandons the enumeration.
        await foreach (var entity in command.ExecuteAsyncEnumerable(DocumentEntity, cancellationToken).ConfigureAwait(false))
        {
            yield return entity;
        }
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<DocumentEntity> GetWithHashesAsync(Guid? typeId, IReadOnlyCollection<long> hashes, Guid? lastId, int? pageSize,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        await using var command = store.CreateCommand();
        // When a parameter is NULL its IS NULL test is true, so a null typeId matches every type
        // and a null lastId starts from the first id.
        var sql = new StringBuilder($"SELECT {Columns} FROM [documents] "
          + "WHERE (@type_id IS NULL OR [type_id] = @type_id) AND (@last_id IS NULL OR [id] > @last_id)");
        // The cast gives both sides of ?? a common type, so a missing value is bound as
        // DBNull.Value, which is SQL NULL.
        command.Parameters.AddWithValue("@type_id", (object?)typeId ?? DBNull.Value);
        command.Parameters.AddWithValue("@last_id", (object?)lastId ?? DBNull.Value);

        // A document needs only one of the hashes: the content filter decides the match afterwards.
        if (hashes.Count > 0)
        {
            // For example, hashes {7, 9} append "AND [id] IN (SELECT [document_id] FROM [hashes]
            // WHERE [value] IN (@hash0, @hash1))" with @hash0 = 7 and @hash1 = 9.
            sql.Append(" AND [id] IN (SELECT [document_id] FROM [hashes] WHERE [value] IN (");
            var index = 0;
            foreach (var hash in hashes)
            {
                sql.Append(index == 0 ? "@hash0" : $", @hash{index}");
                // The post-increment keeps this parameter's name equal to the one just appended to
                // the SQL.
                command.Parameters.AddWithValue($"@hash{index++}", hash);
            }

            sql.Append("))");
        }

        // A negative limit is no limit.
        sql.Append(" ORDER BY [id] LIMIT @page_size;");
        // Null becomes -1, and a page size of 0 gives an empty page. Because rows are ordered by
        // id, passing a page's last id as the next lastId continues the listing.
        command.Parameters.AddWithValue("@page_size", pageSize ?? -1);
        command.CommandText = sql.ToString();

        await foreach (var entity in command.ExecuteAsyncEnumerable(DocumentEntity, cancellationToken).ConfigureAwait(false))
        {
            yield return entity;
        }
    }

    /// <inheritdoc />
    public async Task<int> InsertAsync(DocumentEntity entity, CancellationToken cancellationToken = default)
    {
        await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        await using var command = store.CreateCommand();
        command.CommandText =
            $"INSERT INTO [documents] ({Columns}) VALUES (@id, @type_id, @content, @created_at, @updated_at);";
        // All five columns are bound: @id is a value here and the WHERE key in UpdateAsync.
        AddParameters(command, entity);

        try
        {
            return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (SqliteException ex)
        {
            throw ex.ToDataStoreException();
        }
    }

    /// <inheritdoc />
    public async Task<int> UpdateAsync(DocumentEntity entity, CancellationToken cancellationToken = default)
    {
        await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        await using var command = store.CreateCommand();
        // Every column but id is overwritten, CreatedAt included, so the entity must carry the
        // stored CreatedAt to keep it. When no row has the id, the result is 0, not an error.
        command.CommandText =
            "UPDATE [documents] SET [type_id] = @type_id, [content] = @content, [created_at] = @created_at, [updated_at] = @updated_at "
          + "WHERE [id] = @id;";
        AddParameters(command, entity);

        try
        {
            return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (SqliteException ex)
        {
            throw ex.ToDataStoreException();
        }
    }

    private static void AddParameters(SqliteCommand command, DocumentEntity entity)
    {
        command.Parameters.AddWithValue("@id", entity.Id);
        command.Parameters.AddWithValue("@type_id", entity.TypeId);
        command.Parameters.AddWithValue("@content", entity.Content);
        command.Parameters.AddWithValue("@created_at", entity.CreatedAt);
        command.Parameters.AddWithValue("@updated_at", entity.UpdatedAt);
    }

    /// <summary>
    /// The ordinals must match the column order of <see cref="Columns"/>.
    /// </summary>
    private static DocumentEntity DocumentEntity(DbDataReader reader)
    {
        // GetValue returns the BLOB as a byte[], and the cast takes it as the content.
        return new DocumentEntity
        {
            Id = reader.GetGuid(0),
            TypeId = reader.GetGuid(1),
            Content = (byte[])reader.GetValue(2),
            CreatedAt = reader.GetInt64(3),
            UpdatedAt = reader.GetInt64(4)
        };
    }
}
