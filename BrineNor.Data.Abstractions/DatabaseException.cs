namespace BrineNor.Data.Abstractions;

/// <summary>
/// A failure of the persistent store.
/// </summary>
public class DatabaseException(DatabaseError error, string message, Exception innerException) : Exception(message, innerException)
{
    public DatabaseError Error { get; } = error;
}
