/*
 * Implements IContentSerializer with System.Text.Json: content is written as UTF-8 JSON bytes, and
 * those bytes are parsed back into a JsonObject.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using BrineNor.Data.Abstractions;

namespace BrineNor.Data.Core
{
    /// <summary>
    /// Stores content as plain UTF-8 JSON.
    /// </summary>
    public sealed class JsonContentSerializer : IContentSerializer
    {
        public JsonObject Deserialize(byte[] content)
        {
            return JsonSerializer.Deserialize<JsonObject>(content)!;
        }

        public byte[] Serialize(JsonObject content)
        {
            return JsonSerializer.SerializeToUtf8Bytes(content);
        }
    }
}
