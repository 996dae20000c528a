namespace BrineNor.Data.Abstractions.Persistence;

/// <summary>
/// A row of the documents table; the content is serialized.
/// </summary>
public class DocumentEntity
{
    public Guid Id { get; set; }

    public Guid TypeId { get; set; }

    public byte[] Content { get; set; } = [];

    public long CreatedAt { get; set; }

    public long UpdatedAt { get; set; }
}
