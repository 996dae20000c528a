namespace BrineNor.Data.Abstractions.Persistence;

/// <summary>
/// The stored documents.
/// </summary>
public interface IDocumentRepository
{
    Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken = default);

    Task<DocumentEntity?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);

    Task<DocumentEntity?> GetByTypeAndIdAsync(Guid typeId, Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the documents that relations of the given type lead to from <paramref name="sourceId"/>.
    /// </summary>
    IAsyncEnumerable<DocumentEntity> GetTargetsWithRelationType(Guid sourceId, Guid relationTypeId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets, in id order after <paramref name="lastId"/>, at most <paramref name="pageSize"/> documents of the type (any type when
    /// null) that hold at least one of the content hashes (all documents when there are none).
    /// </summary>
    IAsyncEnumerable<DocumentEntity> GetWithHashesAsync(Guid? typeId, IReadOnlyCollection<long> hashes, Guid? lastId, int? pageSize, CancellationToken cancellationToken = default);

    Task<int> InsertAsync(DocumentEntity entity, CancellationToken cancellationToken = default);

    Task<int> UpdateAsync(DocumentEntity entity, CancellationToken cancellationToken = default);
}
