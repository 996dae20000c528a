namespace BrineNor.Data.Abstractions.Persistence;

/// <summary>
/// A row of the hashes table: one content hash of a document.
/// </summary>
public class HashEntity
{
    public Guid DocumentId { get; set; }

    public long Value { get; set; }
}
