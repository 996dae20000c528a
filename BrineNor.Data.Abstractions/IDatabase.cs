using System.Text.Json.Nodes;

namespace BrineNor.Data.Abstractions;

/// <summary>
/// A document database: documents, relations between them, search by content and configuration values.
/// </summary>
public interface IDatabase : IDisposable, IAsyncDisposable
{
    Task AddDocumentAsync(Document document, CancellationToken cancellationToken = default);

    Task AddRelationAsync(Guid sourceId, Guid typeId, Guid targetId, CancellationToken cancellationToken = default);

    Task DeleteDocumentAsync(Guid documentId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the link from <paramref name="sourceId"/> to <paramref name="targetId"/> and deletes the target with everything
    /// it links to, except documents that other documents link to as well, which only lose the link.
    /// </summary>
    Task DeleteReferenceTargetAsync(Guid sourceId, Guid targetId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the document, or stores the one that <paramref name="factory"/> makes when there is none with that id.
    /// </summary>
    Task<Document> EnsureDocumentAsync(Guid documentId, Func<CancellationToken, Task<Document>> factory, CancellationToken cancellationToken = default);

    IAsyncEnumerable<Document> FindDocumentsAsync(JsonObject filter, Guid? typeId = default, Guid? lastId = default, int? pageSize = default, CancellationToken cancellationToken = default);

    Task<byte[]> GetConfigurationAsync(string key, CancellationToken cancellationToken = default);

    Task<Document?> GetDocumentByIdAsync(Guid documentId, CancellationToken cancellationToken = default);

    Task<Document?> GetDocumentByTypeAndIdAsync(Guid typeId, Guid documentId, CancellationToken cancellationToken = default);

    IAsyncEnumerable<Relation> GetRelationsForDocumentAsync(Guid documentId, CancellationToken cancellationToken = default);

    IAsyncEnumerable<Document> GetTargetDocumentsAsync(Guid sourceId, Guid relationTypeId, CancellationToken cancellationToken = default);

    Task RemoveRelationAsync(Guid sourceId, Guid typeId, Guid targetId, CancellationToken cancellationToken = default);

    Task SaveDocumentAsync(Document document, CancellationToken cancellationToken = default);

    Task<int> SetConfigurationAsync(string key, byte[] value, CancellationToken cancellationToken = default);

    Task UpdateDocumentAsync(Document document, CancellationToken cancellationToken = default);
}
