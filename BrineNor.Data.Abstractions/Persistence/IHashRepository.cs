/*
 * Declares access to the stored content hashes. Each row pairs a document id with one 64-bit
 * value, and one document can have several rows.
 */
namespace BrineNor.Data.Abstractions.Persistence;

/// <summary>
/// The content hashes by which documents are found.
/// </summary>
public interface IHashRepository
{
    /// <summary>
    /// Removes only the row that matches both document and value, while DeleteForDocumentAsync
    /// removes every row of the document.
    /// </summary>
    Task<int> DeleteAsync(Guid documentId, long value, CancellationToken cancellationToken = default);

    Task<int> DeleteForDocumentAsync(Guid documentId, CancellationToken cancellationToken = default);

    IAsyncEnumerable<HashEntity> GetAllAsync(CancellationToken cancellationToken = default);

    Task<HashEntity?> GetAsync(Guid documentId, long value, CancellationToken cancellationToken = default);

    IAsyncEnumerable<HashEntity> GetForDocumentAsync(Guid documentId, CancellationToken cancellationToken = default);

    Task<int> InsertAsync(Guid documentId, long value, CancellationToken cancellationToken = default);
}
