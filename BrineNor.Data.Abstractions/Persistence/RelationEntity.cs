namespace BrineNor.Data.Abstractions.Persistence;

/// <summary>
/// A row of the relations table.
/// </summary>
public class RelationEntity
{
    public Guid SourceId { get; set; }

    public Guid TypeId { get; set; }

    public Guid TargetId { get; set; }
}
