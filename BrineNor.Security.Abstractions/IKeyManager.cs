/*
 * Declares an asynchronous contract for managing keys by name, with each key held as a byte array:
 * checking existence, reading, reading or creating, storing and deleting, with every call
 * accepting an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace BrineNor.Security.Abstractions;

public interface IKeyManager
{
    ValueTask DeleteAsync(string keyName, CancellationToken cancellationToken = default);
    ValueTask<bool> ExistsAsync(string keyName, CancellationToken cancellationToken = default);
    ValueTask<byte[]> GetKeyAsync(string keyName, CancellationToken cancellationToken = default);
    ValueTask<byte[]> GetOrCreateKeyAsync(string keyName, CancellationToken cancellationToken = default);
    Task SetKeyAsync(string keyName, byte[] key, CancellationToken cancellationToken = default);
}
