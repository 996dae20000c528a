namespace BrineNor.Data.Abstractions.Persistence;

/// <summary>
/// The stored relations between documents.
/// </summary>
public interface IRelationRepository
{
    Task<int> DeleteAsync(Guid sourceId, Guid typeId, Guid targetId, CancellationToken cancellationToken = default);

    IAsyncEnumerable<RelationEntity> GetAllAsync(CancellationToken cancellationToken = default);

    Task<RelationEntity> GetAsync(Guid sourceId, Guid typeId, Guid targetId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the relations that the document is the source or the target of.
    /// </summary>
    IAsyncEnumerable<RelationEntity> GetForDocumentAsync(Guid documentId, CancellationToken cancellationToken = default);

    Task<int> InsertAsync(Guid sourceId, Guid typeId, Guid targetId, CancellationToken cancellationToken = default);
}
