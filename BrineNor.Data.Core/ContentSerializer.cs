/*
 * Hands both directions to a replaceable inner serializer, a JsonContentSerializer by default.
 * Changing DefaultSerializer between writes and reads can leave stored bytes unreadable.
 */
using System.Text.Json.Nodes;
using BrineNor.Data.Abstractions;

namespace BrineNor.Data.Core
{
    public class ContentSerializer : IContentSerializer
    {
        public IContentSerializer DefaultSerializer { get; set; } = new JsonContentSerializer();

        public JsonObject Deserialize(byte[] content)
        {
            return DefaultSerializer.Deserialize(content);
        }

        public byte[] Serialize(JsonObject content)
        {
            return DefaultSerializer.Serialize(content);
        }
    }
}
