namespace BrineNor.Data.Abstractions.Schema;

/// <summary>
/// Creates or checks the documents that every database holds.
/// </summary>
public static class SystemDocuments
{
    /// <summary>
    /// With <paramref name="create"/>, stores the system documents that are missing; without it, checks that each one is
    /// there and can be read, and throws <see cref="InvalidOperationException"/> when one is missing.
    /// </summary>
    public static async Task EnsureSystemDocumentsAsync(this IDatabase database, bool create, CancellationToken cancellationToken = default)
    {
        // The root has no type of its own; extensions such as the browser give it its meaning.
        (Guid Id, Guid TypeId, string Name)[] documents =
        [
            (SystemIds.System, Guid.Empty, "System"),
            (SystemIds.DocumentType, SystemIds.DocumentType, "Document Type"),
            (SystemIds.RelationType, SystemIds.DocumentType, "Relation Type")
        ];

        foreach (var (id, typeId, name) in documents)
        {
            if (create)
            {
                await database.EnsureDocumentAsync(id, () => new Document { TypeId = typeId, Content = { [".name"] = name } }, cancellationToken).ConfigureAwait(false);
            }
            else if (await database.GetDocumentByIdAsync(id, cancellationToken).ConfigureAwait(false) is null)
            {
                throw new InvalidOperationException($"The system document {id} is missing.");
            }
        }
    }
}
