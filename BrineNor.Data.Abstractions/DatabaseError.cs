namespace BrineNor.Data.Abstractions;

/// <summary>
/// The kinds of store failure that callers can tell apart.
/// </summary>
public enum DatabaseError
{
    Other,
    ForeignKeyConstraintFailed,
    UniqueConstraintFailed
}
