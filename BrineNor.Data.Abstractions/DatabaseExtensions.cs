/*
 * Lets callers pass a whole Relation, or a factory that returns a Document directly, by unpacking
 * or wrapping the argument and forwarding it to the matching IDatabase method.
 */
namespace BrineNor.Data.Abstractions;

/// <summary>
/// The shorter call forms of <see cref="IDatabase"/> that its callers use.
/// </summary>
public static class DatabaseExtensions
{
    public static Task AddRelationAsync(this IDatabase database, Relation relation, CancellationToken cancellationToken = default)
    {
        return database.AddRelationAsync(relation.SourceId, relation.TypeId, relation.TargetId, cancellationToken);
    }

    public static Task<Document> EnsureDocumentAsync(this IDatabase database, Guid documentId, Func<Document> factory, CancellationToken cancellationToken = default)
    {
        // The factory ignores the token it is given, and its result is wrapped in a completed
        // task.
        return database.EnsureDocumentAsync(documentId, _ => Task.FromResult(factory()), cancellationToken);
    }
}
