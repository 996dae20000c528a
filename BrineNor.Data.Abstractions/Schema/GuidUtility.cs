using System.Security.Cryptography;
using System.Text;

namespace BrineNor.Data.Abstractions.Schema;

/// <summary>
/// Makes name-based ids.
/// </summary>
public static class GuidUtility
{
    /// <summary>
    /// Gets the name-based (RFC 4122 version 5) id of <paramref name="name"/> in the namespace <paramref name="namespaceId"/>:
    /// the same arguments always give the same id.
    /// </summary>
    public static Guid NamespaceGuid(Guid namespaceId, string name)
    {
        var nameBytes = Encoding.UTF8.GetBytes(name);
        var data = new byte[16 + nameBytes.Length];
        namespaceId.TryWriteBytes(data, bigEndian: true, out _);
        nameBytes.CopyTo(data, 16);

        var hash = SHA1.HashData(data);
        hash[6] = (byte)((hash[6] & 0x0F) | 0x50);
        hash[8] = (byte)((hash[8] & 0x3F) | 0x80);
        return new Guid(hash.AsSpan(0, 16), bigEndian: true);
    }
}
