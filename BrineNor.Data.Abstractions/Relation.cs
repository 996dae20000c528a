namespace BrineNor.Data.Abstractions;

/// <summary>
/// A typed link from a source document to a target document; equal when all three ids are.
/// </summary>
public record Relation
{
    public Guid SourceId { get; set; }

    public Guid TypeId { get; set; }

    public Guid TargetId { get; set; }
}
