namespace BrineNor.Data.Abstractions.Persistence;

/// <summary>
/// A row of the change_log table: the last operation on a document (1 insert, 2 update, 3 delete) and when it happened.
/// </summary>
public class ChangeLogEntity
{
    public Guid DocumentId { get; set; }

    public int Operation { get; set; }

    public long Timestamp { get; set; }
}
