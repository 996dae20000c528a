namespace BrineNor.Data.Abstractions.Persistence;

/// <summary>
/// The last change to each document.
/// </summary>
public interface IChangeLogRepository
{
    Task<int> DeleteAsync(Guid documentId, CancellationToken cancellationToken = default);

    IAsyncEnumerable<ChangeLogEntity> GetAllAsync(CancellationToken cancellationToken = default);

    Task<ChangeLogEntity?> GetAsync(Guid documentId, CancellationToken cancellationToken = default);

    Task<int> InsertAsync(Guid documentId, int operation, long timestamp, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the document's entry, or replaces the one it has.
    /// </summary>
    Task<int> SaveAsync(Guid documentId, int operation, long timestamp, CancellationToken cancellationToken = default);

    Task<int> UpdateAsync(Guid documentId, int operation, long timestamp, CancellationToken cancellationToken = default);
}
