using System.Text.Json;
using System.Text.Json.Nodes;

namespace BrineNor.Data.Abstractions;

/// <summary>
/// A document: its id, the id of its type document, its JSON content and its Unix times in milliseconds.
/// </summary>
public class Document
{
    public Guid Id { get; set; }

    public Guid TypeId { get; set; }

    public JsonObject Content { get; set; } = new();

    public long CreatedAt { get; set; }

    public long UpdatedAt { get; set; }

    /// <summary>
    /// Gets the content value of the named property, or the default of <typeparamref name="T"/> when it is missing or null.
    /// </summary>
    public T? GetValueOrDefault<T>(string name)
    {
        return Content.TryGetPropertyValue(name, out var value) && value is not null ? value.Deserialize<T>() : default;
    }

    /// <summary>
    /// Sets the content value of the named property.
    /// </summary>
    public void SetValue<T>(string name, T value)
    {
        Content[name] = JsonSerializer.SerializeToNode(value);
    }
}
