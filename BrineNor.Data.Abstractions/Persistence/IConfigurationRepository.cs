namespace BrineNor.Data.Abstractions.Persistence;

/// <summary>
/// Configuration values by key.
/// </summary>
public interface IConfigurationRepository
{
    Task<byte[]?> GetConfigurationAsync(string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the value, or replaces the one the key has.
    /// </summary>
    Task<int> SetConfigurationAsync(string key, byte[] value, CancellationToken cancellationToken = default);
}
