using System.Text.Json.Nodes;

namespace BrineNor.Data.Abstractions;

/// <summary>
/// Turns document content into the bytes that are stored, and back.
/// </summary>
public interface IContentSerializer
{
    JsonObject Deserialize(byte[] content);

    byte[] Serialize(JsonObject content);
}
