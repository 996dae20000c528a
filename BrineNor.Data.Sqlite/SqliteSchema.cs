/*
 * Prepares a SQLite connection for use by switching the database to write-ahead logging and
 * enabling foreign key checks. It then builds the schema from an embedded SQL script, but only
 * when the database holds no objects yet. One command object is reused for every statement and is
 * disposed when initialization ends.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace BrineNor.Data.Sqlite;

public static class SqliteSchema
{
    private static readonly string[] CommandSeparator = new[] { "GO" };

    public static async Task InitializeAsync(SqliteConnection connection, CancellationToken cancellationToken = default)
    {
        if (connection is null)
            throw new ArgumentNullException(nameof(connection));

        var command = connection.CreateCommand();

        await using (command.ConfigureAwait(false))
        {
            command.CommandText = "PRAGMA journal_mode = 'wal';";
            await command.ExecuteNonQueryAsync(cancellationToken)
                .ConfigureAwait(false);

            // Foreign key enforcement is a per-connection setting in SQLite, so each connection
            // needs this statement.
            command.CommandText = "PRAGMA foreign_keys = ON;";
            await command.ExecuteNonQueryAsync(cancellationToken)
                .ConfigureAwait(false);

            // sqlite_master lists tables, indexes, views and triggers, so any existing object
            // means schema creation is skipped.
            command.CommandText = "SELECT COUNT(*) FROM sqlite_master;";
            var tableCount = (long) await command.ExecuteScalarAsync(cancellationToken)
                .ConfigureAwait(false);

            if (tableCount == 0)
                await CreateSchemaAsync(command, cancellationToken)
                    .ConfigureAwait(false);
        }
    }

    private static async Task CreateSchemaAsync(SqliteCommand command, CancellationToken cancellationToken)
    {
        var assembly = typeof(SqliteSchema).Assembly;
        // The resource name is the assembly's simple name followed by .Scripts.Schema.sql.
        var resourcePath = $"{assembly.GetName().Name}.Scripts.Schema.sql";

        var stream = assembly.GetManifestResourceStream(resourcePath)
                     ?? throw new InvalidOperationException("Missing schema generation script.");

        await using (stream.ConfigureAwait(false))
        using (var reader = new StreamReader(stream))
        {
            var script = await reader.ReadToEndAsync()
                .ConfigureAwait(false);

            // The script is cut at every occurrence of the text GO and empty pieces are dropped.
            // Each remaining piece then runs in order as its own batch.
            var commands = script.Split(CommandSeparator, StringSplitOptions.RemoveEmptyEntries);

            foreach (var item in commands)
            {
                command.CommandText = item;
                await command.ExecuteNonQueryAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
        }
    }
}
