/*
 * Exercises the RDF layer: RdfNodeContainer adding, finding and removing nodes and saving and
 * loading them with an optional password, and RdfDataImporter turning a Turtle vault into
 * documents under a database root through DatabaseManager. The Vault text declares a root, an item
 * type with two icons, an attribute, an input map, a folder under the root and two items in that
 * folder. The tests check how each statement lands as document types, ids, names and content keys,
 * and that a bad file writes nothing. PasswordDialog counts how often a password is asked for.
 */
using System.Security;
using System.Text.Json.Nodes;
using BrineNor.Data.Abstractions;
using BrineNor.Data.Abstractions.Schema;
using BrineNor.Data.Rdf;
using BrineNor.Services;
using BrineNor.Services.Schema;
using BrineNor.ViewModels.Contracts;
using Xunit;

namespace BrineNor.Tests;

public class RdfTests
{
    /// <summary>
    /// Thirty-two hex digits are a Guid in "N" format, so the same text names a node in the Turtle
    /// and parses to the Guid of the imported document.
    /// </summary>
    private const string Root = "0A5E2C1D7B4F4E6A9C3D2B1A0F9E8D7C";
    private const string ItemTypeNode = "1B6F3D2E8C5A4F7B8D4E3C2B1A0F9E8D";
    private const string UserName = "2C7A4E3F9D6B4A8C9E5F4D3C2B1A0F9E";
    private const string Login = "3D8B5F4A0E7C4B9D8F6A5E4D3C2B1A0F";
    private const string Mail = "4E9C6A5B1F8D4C0E9A7B6F5E4D3C2B1A";
    private const string Home = "5F0D7B6C2A9E4D1F8B8C7A6F5E4D3C2B";
    private const string Work = "6A1E8C7D3B0F4E2A9C9D8B7A6F5E4D3C";
    private const string NoteType = "7B2F9D8E4C1A4F3B8D0E9C8B7A6F5E4D";

    /// <summary>
    /// The raw string ends with a blank line, so statements appended to it start on a new line.
    /// </summary>
    private const string Prefixes = """
        @prefix rdf: <http://www.w3.org/1999/02/22-rdf-syntax-ns#> .
        @prefix rdfs: <http://www.w3.org/2000/01/rdf-schema#> .
        @prefix hv: <http://www.brinenor.com/2.0/rdf/nodes/> .
        @prefix hvs: <http://www.brinenor.com/2.0/rdf/schema/> .

        """;

    private const string Vault = Prefixes + $"""
        hv:{Root} rdf:type hvs:Root .
        hv:{ItemTypeNode} rdf:type hvs:Type ; rdfs:label "Item" ; hvs:defaultIcon "item.png" ; hvs:selectedIcon "item-open.png" .
        hv:{UserName} rdf:type hvs:Attribute ; rdfs:label "User name" .
        hv:{Login} rdf:type hvs:InputMap ; rdfs:label "login" .
        hv:{Mail} rdf:type hvs:Folder ; rdfs:label "Mail" ; hvs:parent hv:{Root} .
        hv:{Home} rdf:type hv:{ItemTypeNode} ; rdfs:label "Home" ; rdfs:comment "private" ; hvs:parent hv:{Mail} ;
            hv:{UserName} "alice" ; hv:{Login} hv:{UserName} .
        hv:{Work} rdf:type hv:{ItemTypeNode} ; rdfs:label "Work" ; hvs:parent hv:{Mail} ; hv:{UserName} "bob" .
        """;

    /// <summary>
    /// Returns a new SecureString on each call, or null when built with null, and counts every
    /// call.
    /// </summary>
    private sealed class PasswordDialog(string? password) : IDialogService
    {
        public int Calls { get; private set; }

        public SecureString? ShowPasswordDialog(string message)
        {
            Calls++;
            return Password(password);
        }
    }

    /// <summary>
    /// Null stays null so that Save and Load get no password and work on plain text.
    /// </summary>
    private static SecureString? Password(string? value)
    {
        if (value == null)
            return null;
        var password = new SecureString();
        password.AppendString(value);
        return password;
    }

    private static string WriteFile(string text)
    {
        // Files go to the shared test folder under a random name, so tests never collide.
        var fileName = Path.Combine(TestApplication.Folder, Guid.NewGuid().ToString("N") + ".rdf");
        File.WriteAllText(fileName, text);
        return fileName;
    }

    /// <summary>
    /// Mixes a type, a string label, a boolean and a parent link, so round trips cover each of
    /// those object kinds.
    /// </summary>
    private static Node CreateNode(Uri uri, Uri parent) =>
        new(uri, [
            new PredicateObjectPair(RdfUri.Type, HvsUri.Folder),
            new PredicateObjectPair(RdfsUri.Label, "Mail"),
            new PredicateObjectPair(HvsUri.WordWrap, true),
            new PredicateObjectPair(HvsUri.Parent, parent)
        ]);

    /// <summary>
    /// The manager gets the importer wired in, and a new database is created at a fresh location
    /// for each test.
    /// </summary>
    private static async Task<(DatabaseManager Manager, IDatabase Database)> CreateDatabaseAsync(IDialogService dialog)
    {
        var manager = TestApplication.CreateManager(new RdfDataImporter(dialog));
        return (manager, await manager.CreateAsync(TestApplication.NewDatabaseUri()));
    }

    /// <summary>
    /// Children are the targets of Contains relations from the parent.
    /// </summary>
    private static async Task<List<Document>> GetChildrenAsync(IDatabase database, Guid parentId) =>
        await database.GetTargetDocumentsAsync(parentId, BrowserIds.Contains).ToListAsync();

    [Fact]
    public void ContainerAddsFindsAndRemovesNodes()
    {
        using var container = new RdfNodeContainer();
        var parent = HvUri.CreateUri();
        var node = CreateNode(HvUri.CreateUri(), parent);

        // Add reports false for a subject that is new and true when the same subject is added
        // again; the node still appears once in Nodes.
        Assert.False(container.Add(node));
        Assert.True(container.Add(node));
        Assert.Equal(node, container.GetNodeWithSubject(node.Uri));
        Assert.Equal(node, Assert.Single(container.Nodes));
        Assert.Equal(new[] { node.Uri }, container.GetSubjectsWithPredicateObject(HvsUri.Parent, parent));
        // Lookup by predicate and object finds the node for its own parent only.
        Assert.Empty(container.GetSubjectsWithPredicateObject(HvsUri.Parent, node.Uri));

        // Remove reports true while the node is present and false once it is gone.
        Assert.True(container.Remove(node));
        Assert.Null(container.GetNodeWithSubject(node.Uri));
        Assert.False(container.Remove(node));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("secret")]
    public void SaveThenLoadRoundTripsNodes(string? password)
    {
        var node = CreateNode(HvUri.CreateUri(), HvUri.CreateUri());
        // Creates an empty file only to get a path, which Save then overwrites.
        var fileName = WriteFile("");
        using (var container = new RdfNodeContainer())
        {
            container.Add(node);
            container.Save(fileName, Password(password));
        }

        using var loaded = new RdfNodeContainer();
        loaded.Load(fileName, Password(password));
        // The loaded node must equal the saved one, so Node compares by value.
        Assert.Equal(node, loaded.GetNodeWithSubject(node.Uri));
    }

    [Fact]
    public void EncryptedFileNeedsTheRightPassword()
    {
        var fileName = WriteFile("");
        using (var container = new RdfNodeContainer())
        {
            container.Add(CreateNode(HvUri.CreateUri(), HvUri.CreateUri()));
            container.Save(fileName, Password("secret"));
        }

        using var loaded = new RdfNodeContainer();
        // Loading an encrypted file with no password throws UnauthorizedAccessException; a wrong
        // password may fail with any exception.
        Assert.Throws<UnauthorizedAccessException>(() => loaded.Load(fileName));
        Assert.ThrowsAny<Exception>(() => loaded.Load(fileName, Password("wrong")));
        // Neither failed load added any nodes.
        Assert.Empty(loaded.Nodes);
    }

    [Fact]
    public async Task TurtleFileIsImportedUnderTheRoot()
    {
        var dialog = new PasswordDialog(null);
        var (manager, database) = await CreateDatabaseAsync(dialog);
        var root = database.GetRoot();

        await manager.ImportAsync(new Uri(WriteFile(Vault)), database, root);

        // The vault's type node is stored under the importer's own ItemType id, not under the id
        // given in the file.
        var itemType = await database.GetDocumentByTypeAndIdAsync(SystemIds.DocumentType, RdfDataImporter.ItemType);
        Assert.Equal("Item", itemType!.GetName());
        // The icon statements become the .defaultIcon and .selectedIcon values.
        Assert.Equal("item.png", itemType.GetValueOrDefault<string>(".defaultIcon"));
        Assert.Equal("item-open.png", itemType.GetValueOrDefault<string>(".selectedIcon"));

        var folder = Assert.Single(await GetChildrenAsync(database, root.Id));
        // The folder keeps the id from the file, takes the folder type and uses its label as name.
        Assert.Equal((Guid.Parse(Mail), BrowserIds.FolderType, "Mail"), (folder.Id, folder.TypeId, folder.GetName()));

        // Sorted by name, because the order in which children come back is not asserted.
        var items = (await GetChildrenAsync(database, folder.Id)).OrderBy(d => d.GetName()).ToList();
        Assert.Equal(new[] { "Home", "Work" }, items.Select(d => d.GetName()));
        Assert.All(items, d => Assert.Equal(RdfDataImporter.ItemType, d.TypeId));
        Assert.Equal(new[] { "alice", "bob" }, items.Select(d => d.GetValueOrDefault<string>("User name")));
        // rdfs:comment becomes .description.
        Assert.Equal("private", items[0].GetValueOrDefault<string>(".description"));
        // The input map becomes .maps, keyed by the map's label, with the attribute's label as
        // value.
        Assert.Equal("User name", items[0].GetValueOrDefault<JsonObject>(".maps")!["login"]!.GetValue<string>());
        Assert.Null(items[1].GetValueOrDefault<JsonObject>(".maps"));
        // A plain file needs no password, so the dialog is never called.
        Assert.Equal(0, dialog.Calls);
        await manager.CloseAsync(database);
    }

    [Fact]
    public async Task FileWithoutInputMapsAndWithATypeWithoutItemsIsImported()
    {
        var (manager, database) = await CreateDatabaseAsync(new PasswordDialog(null));
        var statements = Vault
            .Replace($"hv:{Login} rdf:type hvs:InputMap ; rdfs:label \"login\" .", $"hv:{NoteType} rdf:type hvs:Type ; rdfs:label \"Note\" .")
            .Replace($" ; hv:{Login} hv:{UserName}", "");

        await manager.ImportAsync(new Uri(WriteFile(statements)), database, database.GetRoot());

        // Unlike the item type, this type keeps the id given in the file.
        Assert.Equal("Note", (await database.GetDocumentByTypeAndIdAsync(SystemIds.DocumentType, Guid.Parse(NoteType)))!.GetName());
        var folder = Assert.Single(await GetChildrenAsync(database, database.GetRoot().Id));
        Assert.Equal(new[] { "Home", "Work" }, (await GetChildrenAsync(database, folder.Id)).Select(d => d.GetName()).Order());
        await manager.CloseAsync(database);
    }

    [Fact]
    public async Task EncryptedFileAsksForThePasswordOnceAndImports()
    {
        var fileName = WriteFile(Vault);
        using (var container = new RdfNodeContainer())
        {
            // Loads the plain Turtle file and writes it back over itself, encrypted.
            container.Load(fileName);
            container.Save(fileName, Password("secret"));
        }

        var dialog = new PasswordDialog("secret");
        var (manager, database) = await CreateDatabaseAsync(dialog);
        var source = new Uri(fileName);
        // A second importer sharing the dialog recognises the encrypted file.
        Assert.True(new RdfDataImporter(dialog).CanImport(source));

        await manager.ImportAsync(source, database, database.GetRoot());

        // Recognition and import together ask for the password once.
        Assert.Equal(1, dialog.Calls);
        var folder = Assert.Single(await GetChildrenAsync(database, database.GetRoot().Id));
        Assert.Equal(2, (await GetChildrenAsync(database, folder.Id)).Count);
        await manager.CloseAsync(database);
    }

    [Theory]
    [InlineData("Missing root node.", $"hv:{Mail} rdf:type hvs:Folder ; rdfs:label \"Mail\" ; hvs:parent hv:{Root} .")]
    [InlineData("Unexpected predicate: hvs:wordWrap", $"hv:{Root} rdf:type hvs:Root .\nhv:{UserName} rdf:type hvs:Attribute ; hvs:wordWrap true .")]
    public async Task FileWithoutRootOrWithUnexpectedPredicateAddsNothing(string message, string statements)
    {
        var (manager, database) = await CreateDatabaseAsync(new PasswordDialog(null));
        var root = database.GetRoot();
        var source = new Uri(WriteFile(Prefixes + statements));

        // The import fails with the expected message, and the lines below show that nothing was
        // written: neither the root's children nor the Mail document exist.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => manager.ImportAsync(source, database, root));

        Assert.Equal(message, error.Message);
        Assert.Empty(await GetChildrenAsync(database, root.Id));
        Assert.Null(await database.GetDocumentByIdAsync(Guid.Parse(Mail)));
        await manager.CloseAsync(database);
    }

    [Fact]
    public void FileOfAnotherKindCannotBeImported()
    {
        var importer = new RdfDataImporter(new PasswordDialog(null));
        // Content that is not this format, and an empty file, are both refused by CanImport.
        Assert.False(importer.CanImport(new Uri(WriteFile("<rdf:RDF/>"))));
        Assert.False(importer.CanImport(new Uri(WriteFile(""))));
    }
}
