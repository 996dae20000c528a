namespace BrineNor.Data.Abstractions.Schema;

/// <summary>
/// The fixed ids of the documents that every database holds. They are stored in files, so they never change.
/// </summary>
public static class SystemIds
{
    /// <summary>
    /// The root folder document.
    /// </summary>
    public static readonly Guid System = new("29f20354-3361-42b3-9585-31ae9b511999");

    /// <summary>
    /// The type of type documents.
    /// </summary>
    public static readonly Guid DocumentType = new("333768dc-49e5-4a81-b9b0-a8b43d062f03");

    /// <summary>
    /// The type of relation type documents.
    /// </summary>
    public static readonly Guid RelationType = new("d1b18abd-5156-4a06-99b2-5696946ffe3f");
}
