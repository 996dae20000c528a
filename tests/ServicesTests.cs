/*
 * Exercises DatabaseManager with SqliteDataSource and the key manager: creating, closing and
 * reopening a database, content that is not stored as plain JSON, refusal of files that are not
 * SQLite databases, recovering a lost key with a password supplied through PasswordRequest,
 * failure under a wrong key, keys bound to their names, and the saved list of recent databases.
 * ReadRawContent reads the stored bytes around the manager, so the test can look at how content is
 * stored.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using BrineNor.Data.Abstractions;
using BrineNor.Data.Abstractions.Schema;
using BrineNor.Services;
using BrineNor.Services.Schema;
using Microsoft.Data.Sqlite;
using Xunit;

namespace BrineNor.Tests;

public class ServicesTests
{
    /// <summary>
    /// The key's name is stored as UTF-8 bytes in the configuration under DatabaseKeyName.
    /// </summary>
    private static async Task<string> GetKeyNameAsync(IDatabase database) =>
        Encoding.UTF8.GetString(await database.GetConfigurationAsync("DatabaseKeyName"));

    private static byte[] ReadRawContent(Uri location, Guid id)
    {
        // Opens its own connection with pooling off, so no pooled connection stays open on the
        // file once this one is disposed.
        using var connection = new SqliteConnection($"Data Source={location.LocalPath};Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT [content] FROM [documents] WHERE [id] = @id;";
        command.Parameters.AddWithValue("@id", id);
        return (byte[])command.ExecuteScalar()!;
    }

    [Fact]
    public async Task DatabaseIsCreatedClosedAndOpenedAgain()
    {
        var manager = TestApplication.CreateManager();
        var location = TestApplication.NewDatabaseUri();

        var database = await manager.CreateAsync(location);
        var root = database.GetRoot();
        Assert.Equal("System", root.GetName());
        Assert.Equal("Folder", (await database.GetDocumentByTypeAndIdAsync(SystemIds.DocumentType, BrowserIds.FolderType))!.GetName());
        Assert.Equal("Contains", (await database.GetDocumentByTypeAndIdAsync(SystemIds.RelationType, BrowserIds.Contains))!.GetName());
        // Creating the database also created its key under the stored name.
        Assert.True(await TestApplication.KeyManager.ExistsAsync(await GetKeyNameAsync(database)));
        Assert.Equal(location, manager.GetLocation(database));
        Assert.IsType<SqliteDataSource>(manager.GetSource(database));

        var note = new Document { TypeId = BrowserIds.FolderType };
        note.SetName("Notes");
        await database.AddDocumentAsync(note);
        await database.AddRelationAsync(root.Id, BrowserIds.Contains, note.Id);
        // Imports the database's own file into itself; the child list read after reopening still
        // holds only Notes.
        await manager.ImportAsync(location, database, root);
        await manager.CloseAsync(database);

        // After closing, the manager has forgotten both the location and the source.
        Assert.Null(manager.GetLocation(database));
        Assert.Null(manager.GetSource(database));
        // The stored content column does not parse as JSON, so content is not kept as plain JSON.
        Assert.ThrowsAny<JsonException>(() => JsonDocument.Parse(ReadRawContent(location, note.Id)));

        database = await manager.OpenAsync(location);
        var children = await database.GetTargetDocumentsAsync(database.GetRoot().Id, BrowserIds.Contains).ToListAsync();
        Assert.Equal(new[] { "Notes" }, children.Select(d => d.GetName()));
        await manager.CloseAsync(database);
    }

    [Fact]
    public async Task OnlySqliteFilesOpen()
    {
        var manager = TestApplication.CreateManager();
        var source = new SqliteDataSource(TestApplication.KeyManager);
        var missing = TestApplication.NewDatabaseUri();
        var text = TestApplication.NewDatabaseUri();
        File.WriteAllText(text.LocalPath, "This is a text file, not a database.");

        // CanOpen is false both for a missing file and for a text file, and OpenAsync on either
        // throws.
        Assert.False(source.CanOpen(missing));
        Assert.False(source.CanOpen(text));
        await Assert.ThrowsAsync<InvalidOperationException>(() => manager.OpenAsync(missing));
        await Assert.ThrowsAsync<InvalidOperationException>(() => manager.OpenAsync(text));
    }

    [Fact]
    public async Task MissingKeyIsRecoveredWithThePassword()
    {
        var manager = TestApplication.CreateManager();
        var location = TestApplication.NewDatabaseUri();
        var database = await manager.CreateAsync(location);
        var keyName = await GetKeyNameAsync(database);
        await manager.SetRecoveryPasswordAsync(database, "correct horse");
        await manager.CloseAsync(database);
        await TestApplication.KeyManager.DeleteAsync(keyName);

        // Answers are taken in order, one per open: a wrong password, then one of a single space,
        // then the one set above.
        var answers = new Queue<string>(["wrong", " ", "correct horse"]);
        var requests = 0;
        manager.PasswordRequest += (_, e) => { requests++; e.Password = answers.Dequeue(); };

        await Assert.ThrowsAsync<InvalidOperationException>(() => manager.OpenAsync(location));
        await Assert.ThrowsAsync<InvalidOperationException>(() => manager.OpenAsync(location));
        // The two failed opens did not recreate the deleted key.
        Assert.False(await TestApplication.KeyManager.ExistsAsync(keyName));
        database = await manager.OpenAsync(location);

        Assert.Equal(3, requests);
        Assert.Equal("System", database.GetRoot().GetName());
        // The successful open restored the key under its original name.
        Assert.True(await TestApplication.KeyManager.ExistsAsync(keyName));
        await manager.CloseAsync(database);
    }

    [Fact]
    public async Task DatabaseThatCannotBeReadFailsToOpen()
    {
        var manager = TestApplication.CreateManager();
        var location = TestApplication.NewDatabaseUri();
        var database = await manager.CreateAsync(location);
        var keyName = await GetKeyNameAsync(database);
        await manager.CloseAsync(database);
        // Overwrites the key with 32 random bytes; no PasswordRequest handler is attached, so the
        // open just fails.
        await TestApplication.KeyManager.SetKeyAsync(keyName, RandomNumberGenerator.GetBytes(32));

        await Assert.ThrowsAsync<InvalidOperationException>(() => manager.OpenAsync(location));
    }

    [Fact]
    public async Task KeyManagerKeepsKeysBoundToTheirNames()
    {
        var keys = TestApplication.KeyManager;
        var name = "test." + Guid.NewGuid();
        var other = "test." + Guid.NewGuid();

        Assert.Null(await keys.GetKeyAsync(name));
        var key = await keys.GetOrCreateKeyAsync(name);
        // A created key is 32 bytes long, and later calls return the same bytes.
        Assert.Equal(32, key!.Length);
        Assert.Equal(key, await keys.GetOrCreateKeyAsync(name));
        Assert.Equal(key, await keys.GetKeyAsync(name));

        await keys.SetKeyAsync(other, [1, 2, 3]);
        var keyFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EVRILIX Logic", "BrineNor", "Keys");
        // The file name is the hex SHA-256 hash of the key name's UTF-8 bytes, plus .key.
        string FileOf(string keyName) => Path.Combine(keyFolder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(keyName))) + ".key");
        File.Copy(FileOf(name), FileOf(other), true);
        // Copying the file stored for one name over the file of another makes reading fail, so a
        // stored key only unlocks under its own name.
        await Assert.ThrowsAnyAsync<CryptographicException>(async () => await keys.GetKeyAsync(other));

        await keys.DeleteAsync(name);
        Assert.False(await keys.ExistsAsync(name));
    }

    [Fact]
    public void RecentDatabasesAreSavedAndLoaded()
    {
        Assert.NotNull(TestApplication.Folder);
        var settings = ApplicationSettings.Load();
        settings.Recent.Add("/data/first.db");
        settings.Save();

        // A fresh Load sees the path added before Save.
        Assert.Contains("/data/first.db", ApplicationSettings.Load().Recent);
    }
}
