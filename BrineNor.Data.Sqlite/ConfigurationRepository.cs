/*
 * Stores and reads binary values by string key in the configuration table, with one row per key.
 * Both methods await the shared store's InitializeAsync before building a command, and only the
 * write converts SqliteException through ToDataStoreException.
 */
namespace BrineNor.Data.Sqlite;

using System;
using System.Threading;
using System.Threading.Tasks;
using BrineNor.Data.Abstractions.Persistence;

/// <summary>
/// Provides SQL-guarded access to the <c>configuration</c> table.
/// </summary>
public class ConfigurationRepository : IConfigurationRepository
{
    private readonly SqlitePersistentStore store;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationRepository"/> class.
    /// </summary>
    /// <param name="store">The underlying SQLite store.</param>
    internal ConfigurationRepository(SqlitePersistentStore store)
    {
        this.store = store ?? throw new ArgumentNullException(nameof(store));
    }

    /// <inheritdoc />
    public async Task<byte[]?> GetConfigurationAsync(
        string key,
        CancellationToken cancellationToken = default)
    {
        await this.store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        await using var command = this.store.CreateCommand();
        command.CommandText =
            "SELECT [value] FROM [configuration] WHERE [key] = @key;";
        command.Parameters.AddWithValue("@key", key);

        // ExecuteScalarAsync yields the first column of the first row, or null when no row
        // matches, so a missing key comes back as null.
        var value = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return (byte[]?)value;
    }

    /// <inheritdoc />
    public async Task<int> SetConfigurationAsync(
        string key,
        byte[] value,
        CancellationToken cancellationToken = default)
    {
        await this.store.InitializeAsync(cancellationToken).ConfigureAwait(false);

        await using var command = this.store.CreateCommand();
        // Upsert on key: a new key adds a row, while an existing key has its value replaced by the
        // incoming excluded.value. Setting the same key twice therefore keeps only the last bytes.
        command.CommandText =
            "INSERT INTO [configuration] ([key], [value])\r\n"
          + "VALUES (@key, @value)\r\n"
          + "ON CONFLICT ([key]) DO UPDATE SET [value] = excluded.[value];";
        command.Parameters.AddWithValue("@key", key);
        command.Parameters.AddWithValue("@value", value);

        try
        {
            // Reports one changed row whether the key was inserted or its value was replaced.
            return await command
                .ExecuteNonQueryAsync(cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Microsoft.Data.Sqlite.SqliteException ex)
        {
            throw ex.ToDataStoreException();
        }
    }
}
