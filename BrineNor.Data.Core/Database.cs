/*
 * Stores documents with JSON content and the typed relations between them by wrapping a persistent
 * store and a content serializer. Most write methods open a store transaction, write document,
 * hash, relation and change-log rows together, and commit; on any exception they roll back and
 * rethrow. Hash rows come from ContentTokenizer over the content, so FindDocumentsAsync can narrow
 * candidates in the store before ContentFilter checks each deserialized document. Each operation
 * takes its timestamp once, in Unix milliseconds. Disposal closes the store unless leaveOpen was
 * set, and an interlocked flag makes it run once.
 */
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace BrineNor.Data.Core;

/// <summary>
/// Provides high-level database operations for document management, including persistence, removal, filtering by content, and navigation of document relationships using a configured persistent store and content serializer.
/// </summary>
/// <remarks>The Database class coordinates document CRUD operations, querying, and graph-style relationship management by delegating storage concerns to an underlying persistent store and using a supplied content serializer for document content. It supports transactional operations for persisting and deleting documents, allows filtering documents by content, and provides methods for traversing and managing document relationships. This class is suitable for applications that require structured storage and retrieval of documents with both metadata and arbitrary JSON content, as well as for modeling connected data graphs.</remarks>
/// <param name="persistentStore">The underlying persistent store used for low-level database operations.</param>
/// <param name="contentSerializer">The serializer used to convert document content to and from its stored format.</param>
/// <param name="leaveOpen">true to leave the underlying persistent store open when the Database instance is disposed; otherwise, false.</param>
public class Database(
    Abstractions.Persistence.IPersistentStore persistentStore,
    Abstractions.IContentSerializer contentSerializer,
    bool leaveOpen = false) : Abstractions.IDatabase
{
    /// <summary>
    /// The constructor arguments are checked here, so a null serializer or store fails at
    /// construction rather than on first use.
    /// </summary>
    private readonly Abstractions.IContentSerializer contentSerializer = contentSerializer ?? throw new ArgumentNullException(nameof(contentSerializer));
    /// <summary>
    /// When true, neither Dispose nor DisposeAsync touches the store, and the caller keeps
    /// ownership of it.
    /// </summary>
    private readonly bool leaveOpen = leaveOpen;
    private readonly Abstractions.Persistence.IPersistentStore persistentStore = persistentStore ?? throw new ArgumentNullException(nameof(persistentStore));
    /// <summary>
    /// Dispose flag, 0 until the first dispose path swaps it to 1 with Interlocked.Exchange; it is
    /// an int so the swap can be atomic.
    /// </summary>
    private int disposed;

    /// <summary>
    /// Releases unmanaged resources when the instance is finalized.
    /// </summary>
    ~Database()
    {
        // A finalizer passes false, so the store, a managed object that may already be finalized,
        // is not disposed from here.
        Dispose(false);
    }

    /// <inheritdoc />
    public async Task AddDocumentAsync(Abstractions.Document document, CancellationToken cancellationToken = default)
    {
        if (document is null)
        {
            throw new ArgumentNullException(nameof(document));
        }

        try
        {
            // One timestamp is used for both CreatedAt and UpdatedAt, so a new document starts
            // with the two equal.
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            // An empty Id gets a fresh Guid; any other Id is kept, so the caller can choose the
            // key.
            var entity = new Abstractions.Persistence.DocumentEntity
            {
                Id = (document.Id == Guid.Empty) ? Guid.NewGuid() : document.Id,
                TypeId = document.TypeId,
                Content = contentSerializer.Serialize(document.Content),
                CreatedAt = timestamp,
                UpdatedAt = timestamp
            };

            // The transaction starts after the entity is built, so serializer work happens before
            // any store call.
            await persistentStore.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

            await persistentStore
                .Documents
                .InsertAsync(entity, cancellationToken)
                .ConfigureAwait(false);

            // One hash row per token hash of the content; these rows are what FindDocumentsAsync
            // matches filter hashes against.
            foreach (var hash in ContentTokenizer.EnumerateHashes(document.Content))
            {
                await persistentStore
                    .Hashes
                    .InsertAsync(entity.Id, hash, cancellationToken)
                    .ConfigureAwait(false);
            }

            // Every insert path in this class logs the value 1, updates and relation adds log 2,
            // and deletes log 3.
            await persistentStore
                .ChangeLog
                .SaveAsync(entity.Id, 1, entity.UpdatedAt, cancellationToken)
                .ConfigureAwait(false);

            await persistentStore.CommitTransactionAsync(cancellationToken).ConfigureAwait(false);

            // The caller's object is changed only after commit, so on failure it keeps its
            // original Id and times.
            document.Id = entity.Id;
            document.CreatedAt = entity.CreatedAt;
            document.UpdatedAt = entity.UpdatedAt;
        }
        catch
        {
            // Runs for any exception in the try block, and the original exception is then rethrown
            // unchanged.
            await persistentStore.RollbackTransactionAsync(cancellationToken).ConfigureAwait(false);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task AddRelationAsync(Guid sourceId, Guid typeId, Guid targetId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Both change-log entries below share this timestamp.
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            await persistentStore.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

            // The Guids are passed on unchecked; whether the ends must exist is left to the store.
            await persistentStore
                .Relations
                .InsertAsync(sourceId, typeId, targetId, cancellationToken)
                .ConfigureAwait(false);

            // Both the source and the target get a change-log entry with value 2, so either side
            // shows the new link.
            await persistentStore
                .ChangeLog
                .SaveAsync(sourceId, 2, timestamp, cancellationToken)
                .ConfigureAwait(false);

            await persistentStore
                .ChangeLog
                .SaveAsync(targetId, 2, timestamp, cancellationToken)
                .ConfigureAwait(false);

            await persistentStore.CommitTransactionAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            await persistentStore.RollbackTransactionAsync(cancellationToken).ConfigureAwait(false);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task DeleteDocumentAsync(Guid documentId, CancellationToken cancellationToken = default)
    {
        try
        {
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            await persistentStore.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

            // Hash rows are removed before the document row, in the same transaction, so no hash
            // is left without its document.
            await persistentStore
                .Hashes
                .DeleteForDocumentAsync(documentId, cancellationToken)
                .ConfigureAwait(false);

            await persistentStore
                .Documents
                .DeleteAsync(documentId, cancellationToken)
                .ConfigureAwait(false);

            await persistentStore
                .ChangeLog
                .SaveAsync(documentId, 3, timestamp, cancellationToken)
                .ConfigureAwait(false);

            await persistentStore.CommitTransactionAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            await persistentStore.RollbackTransactionAsync(cancellationToken).ConfigureAwait(false);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task DeleteReferenceTargetAsync(Guid sourceId, Guid targetId, CancellationToken cancellationToken = default)
    {
        try
        {
            // The whole recursive cascade runs in this one transaction; a throw anywhere,
            // including from Single, rolls all of it back.
            await persistentStore.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

            await DeleteWithReferenceTargetRecursion(sourceId, targetId).ConfigureAwait(false);

            await persistentStore.CommitTransactionAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            await persistentStore.RollbackTransactionAsync(cancellationToken).ConfigureAwait(false);
            throw;
        }

        // Removes the link from parentId to documentId. If other links still point at documentId,
        // it stops there. Otherwise it recurses into each document that documentId links to and
        // then deletes documentId. For example, with A→B, B→D and nothing else, the call (A, B)
        // removes A→B, recurses into (B, D), which removes B→D and deletes D, and then deletes B.
        // With A→B and C→B, only A→B is removed.
        async Task DeleteWithReferenceTargetRecursion(Guid parentId, Guid documentId)
        {
            // The list is read once, before any delete, and the code filters it by both target and
            // source, so it holds the links going into and out of documentId.
            var relations = await persistentStore
                .Relations
                .GetForDocumentAsync(documentId, cancellationToken)
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // Links pointing at documentId. Their count decides whether documentId is shared or
            // owned only by parentId.
            var inverseRelations = relations.Where(x => x.TargetId == documentId).ToList();

            if (inverseRelations.Count > 1)
            {
                //Delete the parentId specific relation

                var parentOnlyInverse = inverseRelations.Single(x => x.SourceId == parentId);


                // Only the link from parentId is removed; the other links into documentId are left
                // in place.
                await persistentStore
                    .Relations
                    .DeleteAsync(parentOnlyInverse.SourceId, parentOnlyInverse.TypeId, parentOnlyInverse.TargetId, cancellationToken)
                    .ConfigureAwait(false);

                // The other documents still link to it, so it and its children stay.
                return;
            }
            else
            {
                // Single throws unless the one link comes from parentId, for example when the
                // starting pair is not actually linked.
                var relation = inverseRelations.Single(x => x.SourceId == parentId);

                // The single link into documentId is removed before recursing, so each child sees
                // one fewer link.
                await persistentStore
                    .Relations
                    .DeleteAsync(relation.SourceId, relation.TypeId, relation.TargetId, cancellationToken)
                    .ConfigureAwait(false);
            }

            //Handle children
            var childOrReferenceRelations = relations.Where(x => x.SourceId == documentId).ToList();

            // Children come from the list read before any delete. Each child gets the same rule:
            // it is deleted only if this document was its only source.
            foreach (var relation in childOrReferenceRelations)
            {
                await DeleteWithReferenceTargetRecursion(documentId, relation.TargetId).ConfigureAwait(false);
            }

            // Deletes the document's hash rows and its row and logs value 3. This runs after its
            // children are handled.
            await DeleteDocumentAsync(documentId, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Releases all resources used by the current instance of the class.
    /// </summary>
    /// <remarks>Call this method when you are finished using the object to ensure that any unmanaged
    /// resources are properly released. After calling Dispose, the object should not be used
    /// further.</remarks>
    public void Dispose()
    {
        // Passing true lets Dispose(bool) dispose the store. Suppressing finalization then stops
        // the finalizer from running a second, useless pass.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases all resources used by the current instance of the class.
    /// </summary>
    /// <remarks>Call this method when you are finished using the object to free unmanaged resources and
    /// release memory. After calling DisposeAsync, the object should not be used further.</remarks>
    /// <returns>A task that represents the asynchronous dispose operation.</returns>
    public async ValueTask DisposeAsync()
    {
        // DisposeAsyncCore sets the disposed flag first, so the Dispose(false) that follows
        // returns at once and only stops the finalizer.
        await DisposeAsyncCore().ConfigureAwait(false);

        Dispose(false);
        GC.SuppressFinalize(this);
    }

    /// <inheritdoc />
    public async Task<Abstractions.Document> EnsureDocumentAsync(Guid documentId,
                                                                 Func<CancellationToken, Task<Abstractions.Document>> factory,
                                                                 CancellationToken cancellationToken = default)
    {
        // The factory is checked up front even though it is called only when the document is
        // missing.
        if (factory is null)
        {
            throw new ArgumentNullException(nameof(factory));
        }

        try
        {
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            // Lookup and insert share one transaction, so the read and the create are committed
            // together.
            await persistentStore.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

            var entity = await persistentStore
                .Documents
                .GetByIdAsync(documentId, cancellationToken)
                .ConfigureAwait(false);

            if (entity is null)
            {
                // The factory runs only when no row exists. Its Id, CreatedAt and UpdatedAt are
                // ignored, and documentId is used as the key even when it is Guid.Empty.
                var document = await factory(cancellationToken).ConfigureAwait(false);

                entity = new Abstractions.Persistence.DocumentEntity
                {
                    Id = documentId,
                    TypeId = document.TypeId,
                    Content = contentSerializer.Serialize(document.Content),
                    CreatedAt = timestamp,
                    UpdatedAt = timestamp
                };

                await persistentStore
                    .Documents
                    .InsertAsync(entity, cancellationToken)
                    .ConfigureAwait(false);

                // Same indexing as AddDocumentAsync: hashes come from the factory document's
                // content, not from the serialized bytes.
                foreach (var hash in ContentTokenizer.EnumerateHashes(document.Content))
                {
                    await persistentStore
                        .Hashes
                        .InsertAsync(entity.Id, hash, cancellationToken)
                        .ConfigureAwait(false);
                }

                await persistentStore
                    .ChangeLog
                    .SaveAsync(entity.Id, 1, entity.UpdatedAt, cancellationToken)
                    .ConfigureAwait(false);
            }

            // The commit also runs when the document already existed and nothing was written.
            await persistentStore.CommitTransactionAsync(cancellationToken).ConfigureAwait(false);

            // The result is rebuilt from the stored entity in both cases, so its content is a
            // fresh deserialization, not the factory's object.
            return new Abstractions.Document
            {
                Id = entity.Id,
                TypeId = entity.TypeId,
                Content = contentSerializer.Deserialize(entity.Content.ToArray()),
                CreatedAt = entity.CreatedAt,
                UpdatedAt = entity.UpdatedAt
            };
        }
        catch
        {
            await persistentStore.RollbackTransactionAsync(cancellationToken).ConfigureAwait(false);
            throw;
        }
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<Abstractions.Document> FindDocumentsAsync(JsonObject filter,
                                                                            Guid? typeId = default,
                                                                            Guid? lastId = default,
                                                                            int? pageSize = default,
                                                                            [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Page size is clamped to 1 through 1000, so 5000 becomes 1000 and 0 or a negative value
        // becomes 1. Null is left as is.
        if (pageSize is not null)
        {
            pageSize = Math.Clamp(pageSize.Value, 1, 1000);
        }

        // The filter is tokenized the same way as stored content, so the store can return only
        // documents carrying these hashes.
        var hashes = ContentTokenizer.EnumerateHashes(filter).ToList();

        // Counts documents yielded across all store pages, not rows read; only matches passing
        // ContentFilter count toward pageSize.
        var readPage = 0;
        int count;
        // Keyset paging: each pass asks the store for rows after lastId. For example, with
        // pageSize 10, a first pass that reads 10 rows and yields 4 matches leaves count at 10 and
        // readPage at 4, so another pass runs after the last row read. With no page size,
        // comparisons against null are false, so there is one pass and no early break.
        do
        {
            var entities = persistentStore
                .Documents
                .GetWithHashesAsync(typeId, hashes, lastId, pageSize, cancellationToken)
                .ConfigureAwait(false);

            count = 0;
            await foreach (var entity in entities)
            {
                count++;
                // The cursor moves past every row read, including those rejected below, so a later
                // pass does not read them again.
                lastId = entity.Id;

                var content = contentSerializer.Deserialize(entity.Content.ToArray());

                // The hash lookup only narrows candidates. This check compares the filter against
                // the whole content, ignoring case in string comparisons.
                if (!ContentFilter.IsMatch(filter, content, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                yield return new Abstractions.Document
                {
                    Id = entity.Id,
                    TypeId = entity.TypeId,
                    Content = content,
                    CreatedAt = entity.CreatedAt,
                    UpdatedAt = entity.UpdatedAt
                };

                readPage++;
                // Stops reading as soon as pageSize matches have been yielded, even if the current
                // store page has more rows.
                if (readPage >= pageSize)
                {
                    break;
                }
            }

            // Cancellation between passes ends the enumeration quietly instead of throwing; within
            // a pass, the token is passed on to the store.
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }
        }
        while (count > 0 && readPage < pageSize);
    }

    /// <inheritdoc />
    public async Task<byte[]> GetConfigurationAsync(string key, CancellationToken cancellationToken = default)
    {
        // Passes straight to the store, with no transaction and no change-log entry.
        return await persistentStore
            .Configuration
            .GetConfigurationAsync(key, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<Abstractions.Document?> GetDocumentByIdAsync(Guid documentId, CancellationToken cancellationToken = default)
    {
        var entity = await persistentStore
            .Documents
            .GetByIdAsync(documentId, cancellationToken)
            .ConfigureAwait(false);

        // A missing row gives null rather than an exception.
        return entity is null
            ? null
            : new Abstractions.Document
            {
                Id = entity.Id,
                TypeId = entity.TypeId,
                Content = contentSerializer.Deserialize(entity.Content.ToArray()),
                CreatedAt = entity.CreatedAt,
                UpdatedAt = entity.UpdatedAt
            };
    }

    /// <inheritdoc />
    public async Task<Abstractions.Document?> GetDocumentByTypeAndIdAsync(Guid typeId, Guid documentId, CancellationToken cancellationToken = default)
    {
        // The store lookup takes both keys, so a document stored under another type is not
        // returned here.
        var entity = await persistentStore
            .Documents
            .GetByTypeAndIdAsync(typeId, documentId, cancellationToken)
            .ConfigureAwait(false);

        return entity is null
            ? null
            : new Abstractions.Document
            {
                Id = entity.Id,
                TypeId = entity.TypeId,
                Content = contentSerializer.Deserialize(entity.Content.ToArray()),
                CreatedAt = entity.CreatedAt,
                UpdatedAt = entity.UpdatedAt
            };
    }

    /// <inheritdoc />
    public IAsyncEnumerable<Abstractions.Relation> GetRelationsForDocumentAsync(Guid documentId, CancellationToken cancellationToken = default)
    {
        // Lazy projection: nothing is read from the store until the caller enumerates, and the
        // caller's token is used then.
        return persistentStore
            .Relations
            .GetForDocumentAsync(documentId, cancellationToken)
            .Select((entity) => new Abstractions.Relation
            {
                SourceId = entity.SourceId,
                TypeId = entity.TypeId,
                TargetId = entity.TargetId
            });
    }

    /// <inheritdoc />
    public IAsyncEnumerable<Abstractions.Document> GetTargetDocumentsAsync(Guid sourceId, Guid relationTypeId, CancellationToken cancellationToken = default)
    {
        // Each target's content is deserialized only as that item is enumerated.
        return persistentStore
            .Documents
            .GetTargetsWithRelationType(sourceId, relationTypeId, cancellationToken)
            .Select(entity => new Abstractions.Document
            {
                Id = entity.Id,
                TypeId = entity.TypeId,
                Content = contentSerializer.Deserialize(entity.Content.ToArray()),
                CreatedAt = entity.CreatedAt,
                UpdatedAt = entity.UpdatedAt
            });
    }

    /// <inheritdoc />
    public Task RemoveRelationAsync(Guid sourceId, Guid typeId, Guid targetId, CancellationToken cancellationToken = default)
    {
        // Unlike AddRelationAsync, this opens no transaction and writes no change-log entry for
        // either end.
        return persistentStore
            .Relations
            .DeleteAsync(sourceId, typeId, targetId, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SaveDocumentAsync(Abstractions.Document document, CancellationToken cancellationToken = default)
    {
        if (document is null)
        {
            throw new ArgumentNullException(nameof(document));
        }

        try
        {
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            await persistentStore.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

            // An upsert keyed on document.Id. If no row is found, a new one is inserted, and a new
            // Guid is made when the Id is empty.
            var entity = await persistentStore
                .Documents
                .GetByIdAsync(document.Id, cancellationToken)
                .ConfigureAwait(false);

            if (entity is null)
            {
                entity = new Abstractions.Persistence.DocumentEntity
                {
                    Id = (document.Id == Guid.Empty) ? Guid.NewGuid() : document.Id,
                    TypeId = document.TypeId,
                    Content = contentSerializer.Serialize(document.Content),
                    CreatedAt = timestamp,
                    UpdatedAt = timestamp
                };

                await persistentStore
                    .Documents
                    .InsertAsync(entity, cancellationToken)
                    .ConfigureAwait(false);

                foreach (var hash in ContentTokenizer.EnumerateHashes(document.Content))
                {
                    await persistentStore
                        .Hashes
                        .InsertAsync(entity.Id, hash, cancellationToken)
                        .ConfigureAwait(false);
                }

                // New documents log value 1 here, the same as AddDocumentAsync.
                await persistentStore
                    .ChangeLog
                    .SaveAsync(entity.Id, 1, entity.UpdatedAt, cancellationToken)
                    .ConfigureAwait(false);
            }
            else
            {
                // CreatedAt stays as stored; only the type, content and UpdatedAt change.
                entity.TypeId = document.TypeId;
                entity.Content = contentSerializer.Serialize(document.Content);
                entity.UpdatedAt = timestamp;

                await persistentStore
                    .Documents
                    .UpdateAsync(entity, cancellationToken)
                    .ConfigureAwait(false);

                // Old hashes are deleted before new ones are inserted, so tokens from earlier
                // content no longer match filters in FindDocumentsAsync.
                await persistentStore
                    .Hashes
                    .DeleteForDocumentAsync(entity.Id, cancellationToken)
                    .ConfigureAwait(false);

                foreach (var hash in ContentTokenizer.EnumerateHashes(document.Content))
                {
                    await persistentStore
                        .Hashes
                        .InsertAsync(entity.Id, hash, cancellationToken)
                        .ConfigureAwait(false);
                }

                await persistentStore
                    .ChangeLog
                    .SaveAsync(entity.Id, 2, entity.UpdatedAt, cancellationToken)
                    .ConfigureAwait(false);
            }

            await persistentStore.CommitTransactionAsync(cancellationToken).ConfigureAwait(false);

            document.Id = entity.Id;
            document.CreatedAt = entity.CreatedAt;
            // On the insert path this equals entity.UpdatedAt; on the update path it is the new
            // time, while CreatedAt keeps the stored value.
            document.UpdatedAt = timestamp;
        }
        catch
        {
            await persistentStore.RollbackTransactionAsync(cancellationToken).ConfigureAwait(false);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<int> SetConfigurationAsync(string key, byte[] value, CancellationToken cancellationToken = default)
    {
        return await persistentStore
            .Configuration
            .SetConfigurationAsync(key, value, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task UpdateDocumentAsync(Abstractions.Document document, CancellationToken cancellationToken = default)
    {
        if (document is null)
        {
            throw new ArgumentNullException(nameof(document));
        }

        try
        {
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            await persistentStore.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

            // Unlike SaveDocumentAsync, there is no insert path. If no row exists, the dereference
            // below throws, and the catch rolls back and rethrows.
            var entity = await persistentStore
                .Documents
                .GetByIdAsync(document.Id, cancellationToken)
                .ConfigureAwait(false);

            entity!.TypeId = document.TypeId;
            entity.Content = contentSerializer.Serialize(document.Content);
            entity.UpdatedAt = timestamp;

            await persistentStore
                .Documents
                .UpdateAsync(entity, cancellationToken)
                .ConfigureAwait(false);

            // Hashes are rebuilt from the new content, as in the update path of SaveDocumentAsync.
            await persistentStore
                .Hashes
                .DeleteForDocumentAsync(entity.Id, cancellationToken)
                .ConfigureAwait(false);

            foreach (var hash in ContentTokenizer.EnumerateHashes(document.Content))
            {
                await persistentStore
                    .Hashes
                    .InsertAsync(entity.Id, hash, cancellationToken)
                    .ConfigureAwait(false);
            }

            await persistentStore
                .ChangeLog
                .SaveAsync(entity.Id, 2, entity.UpdatedAt, cancellationToken)
                .ConfigureAwait(false);

            await persistentStore.CommitTransactionAsync(cancellationToken).ConfigureAwait(false);

            // document.Id is not assigned here because the row was looked up by it.
            document.CreatedAt = entity.CreatedAt;
            document.UpdatedAt = timestamp;
        }
        catch
        {
            await persistentStore.RollbackTransactionAsync(cancellationToken).ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Releases the unmanaged resources used by the object and optionally releases the managed resources.
    /// </summary>
    /// <remarks>This method must be called to properly release resources if the object is disposed. When
    /// called with <paramref name="disposing"/> set to <see langword="true"/>, both managed and unmanaged resources
    /// are released. If set to <see langword="false"/>, only unmanaged resources are released. This method is typically
    /// called by the public Dispose method and the finalizer.</remarks>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
        // The first caller swaps 0 to 1 and continues; every later call, from any thread or
        // dispose path, sees 1 and returns.
        if (Interlocked.Exchange(ref disposed, 1) == 1)
        {
            return;
        }

        // On the finalizer path, disposing is false, so the store is left alone there.
        if (disposing && !leaveOpen)
        {
            persistentStore.Dispose();
        }
    }

    /// <summary>
    /// Performs asynchronous cleanup of managed resources associated with this instance.
    /// </summary>
    /// <remarks>Override this method to release or dispose of any asynchronous resources held by the
    /// object. This method is typically called as part of the asynchronous dispose pattern to ensure timely cleanup of
    /// resources such as database connections or streams.</remarks>
    /// <returns>A ValueTask that represents the asynchronous cleanup operation.</returns>
    protected virtual async ValueTask DisposeAsyncCore()
    {
        // This shares the flag with Dispose(bool), so after an async dispose, a later Dispose does
        // nothing, and the reverse.
        if (Interlocked.Exchange(ref disposed, 1) == 1)
        {
            return;
        }

        // The store is disposed asynchronously here, in place of the synchronous call in
        // Dispose(bool).
        if (!leaveOpen)
        {
            await persistentStore.DisposeAsync().ConfigureAwait(false);
        }
    }
}
