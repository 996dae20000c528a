/*
 * Exercises Database, built on SqlitePersistentStore and ContentSerializer, through document add,
 * save, update, ensure and delete, content-filter searches with keyset paging, relations, deletion
 * of a subtree below a reference, rollback after failed writes, configuration values and
 * AesContentSerializer. Each test builds its own database from CreateDatabase, so no state passes
 * between tests. Only the first test uses a file, so that a second Database on the same path can
 * show what the first wrote. Ids from Id(n) make the expected order of search results explicit.
 */
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using BrineNor.Data.Abstractions;
using BrineNor.Data.Core;
using BrineNor.Data.Sqlite;
using Xunit;

namespace BrineNor.Tests;

public class DatabaseTests
{
    /// <summary>
    /// Generated once when the class is first used, so every test in a run shares these ids, while
    /// separate runs get different ones. TypeA and TypeB serve as document types, and TypeB also as
    /// an unused relation type; Contains is the relation type for links.
    /// </summary>
    private static readonly Guid TypeA = Guid.NewGuid();
    private static readonly Guid TypeB = Guid.NewGuid();
    private static readonly Guid Contains = Guid.NewGuid();

    /// <summary>
    /// The default ":memory:" source gives the database an in-memory SQLite store that nothing else
    /// can see; a file path makes the data outlive the Database, as the reopen at the end of the
    /// first test needs.
    /// </summary>
    private static Database CreateDatabase(string dataSource = ":memory:") =>
        new(new SqlitePersistentStore($"Data Source={dataSource}"), new ContentSerializer());

    /// <summary>
    /// With id left at its default of Guid.Empty, choosing the id is left to the database; the
    /// first test asserts that adding replaces it.
    /// </summary>
    private static Document NewDocument(Guid typeId, JsonObject content, Guid id = default) =>
        new() { Id = id, TypeId = typeId, Content = content };

    /// <summary>
    /// The value fills the last group as twelve zero-padded digits, so Id(5) is
    /// 00000000-0000-0000-0000-000000000005; the expected arrays list these ids in ascending order
    /// of the number.
    /// </summary>
    private static Guid Id(int value) => new($"00000000-0000-0000-0000-{value:D12}");

    [Fact]
    public async Task DocumentsAreAddedSavedUpdatedEnsuredAndDeleted()
    {
        // A fresh random subfolder under the temp path, so the file cannot exist yet when the
        // first database opens it.
        var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "documents.db");
        Guid addedId;
        // The block disposes the first database before the same file is reopened below.
        await using (var database = CreateDatabase(fileName))
        {
            var added = NewDocument(TypeA, new JsonObject { ["name"] = "first" });
            await database.AddDocumentAsync(added);
            addedId = added.Id;
            Assert.NotEqual(Guid.Empty, addedId);
            // A newly added document starts with both timestamps set to the same value.
            Assert.Equal(added.CreatedAt, added.UpdatedAt);

            var saved = NewDocument(TypeA, new JsonObject { ["name"] = "second" });
            // The first save of an unknown document inserts it; the second save of the same
            // instance updates it.
            await database.SaveDocumentAsync(saved);
            var createdAt = saved.CreatedAt;
            // Waiting a few milliseconds lets the clock move, so the strict greater-than on
            // UpdatedAt below can hold.
            await Task.Delay(5);
            saved.Content["name"] = "second, saved again";
            await database.SaveDocumentAsync(saved);
            Assert.Equal(createdAt, saved.CreatedAt);
            Assert.True(saved.UpdatedAt > createdAt);

            await Task.Delay(5);
            saved.TypeId = TypeB;
            saved.Content["name"] = "updated";
            // An update may change the type, so the document is afterwards found under TypeB and
            // no longer under TypeA.
            await database.UpdateDocumentAsync(saved);
            var read = await database.GetDocumentByTypeAndIdAsync(TypeB, saved.Id);
            Assert.Equal("updated", read!.GetValueOrDefault<string>("name"));
            Assert.Equal(createdAt, read.CreatedAt);
            Assert.Equal(saved.UpdatedAt, read.UpdatedAt);
            Assert.Null(await database.GetDocumentByTypeAndIdAsync(TypeA, saved.Id));
            // Updating an id that was never stored must fail; the test accepts any exception type.
            await Assert.ThrowsAnyAsync<Exception>(() => database.UpdateDocumentAsync(NewDocument(TypeA, new JsonObject(), Guid.NewGuid())));

            var calls = 0;
            var ensuredId = Guid.NewGuid();
            // The factory returns a document with an empty id, yet the result carries ensuredId,
            // so the requested id is applied to what the factory builds.
            var ensured = await database.EnsureDocumentAsync(ensuredId, () => { calls++; return NewDocument(TypeA, new JsonObject { ["name"] = "ensured" }); });
            // The id now exists, so the factory is not called and the stored document comes back;
            // its TypeA type, name and CreatedAt show the TypeB document from this factory was
            // never used.
            var again = await database.EnsureDocumentAsync(ensuredId, () => { calls++; return NewDocument(TypeB, new JsonObject()); });
            Assert.Equal(1, calls);
            Assert.Equal(ensuredId, again.Id);
            Assert.Equal(TypeA, again.TypeId);
            Assert.Equal("ensured", again.GetValueOrDefault<string>("name"));
            Assert.Equal(ensured.CreatedAt, again.CreatedAt);

            await database.DeleteDocumentAsync(saved.Id);
            Assert.Null(await database.GetDocumentByIdAsync(saved.Id));
            // After deletion the document is gone from content search as well as from lookup by
            // id.
            Assert.Empty(await database.FindDocumentsAsync(new JsonObject { ["name"] = "updated" }).ToListAsync());
        }

        await using (var reopened = CreateDatabase(fileName))
        {
            // Only the first document is checked after reopening, as it was added and never
            // changed or deleted.
            Assert.Equal("first", (await reopened.GetDocumentByIdAsync(addedId))!.GetValueOrDefault<string>("name"));
        }
    }

    [Fact]
    public async Task FindDocumentsMatchesContentFilters()
    {
        await using var database = CreateDatabase();
        await database.AddDocumentAsync(NewDocument(TypeA, new JsonObject { ["name"] = "Alpha", ["color"] = "red", ["tags"] = new JsonArray("north", "east"), ["due"] = "1999-12-31T18:45:00Z" }, Id(1)));
        await database.AddDocumentAsync(NewDocument(TypeA, new JsonObject { ["name"] = "Beta", ["color"] = "red", ["tags"] = new JsonArray("south") }, Id(2)));
        await database.AddDocumentAsync(NewDocument(TypeB, new JsonObject { ["name"] = "Alpha", ["color"] = "blue" }, Id(3)));

        // Projects results to ids so each case compares an ordered id array.
        async Task<Guid[]> Find(JsonObject filter, Guid? typeId = null) =>
            await database.FindDocumentsAsync(filter, typeId).Select(d => d.Id).ToArrayAsync();

        // String values match without regard to case, and all keys must match: Id(3) has the name
        // but is blue, so only Id(1) remains.
        Assert.Equal(new[] { Id(1) }, await Find(new JsonObject { ["name"] = "alpha", ["color"] = "RED" }));
        // An array filter matches a document whose array shares any element: Id(1) has north and
        // Id(2) has south, while west matches nothing.
        Assert.Equal(new[] { Id(1), Id(2) }, await Find(new JsonObject { ["tags"] = new JsonArray("west", "south", "north") }));
        // The filter's time with a +05:30 offset names the same instant as the UTC time stored for
        // Id(1), so times are compared as instants rather than as text.
        Assert.Equal(new[] { Id(1) }, await Find(JsonNode.Parse("""{ "due": "2000-01-01T00:15:00+05:30" }""")!.AsObject()));
        Assert.Empty(await Find(new JsonObject { ["color"] = "green" }));
        // The type argument narrows results to TypeB, leaving out Id(1), which has the same name
        // under TypeA.
        Assert.Equal(new[] { Id(3) }, await Find(new JsonObject { ["name"] = "Alpha" }, TypeB));
        // An empty filter matches every document.
        Assert.Equal(new[] { Id(1), Id(2), Id(3) }, await Find(new JsonObject()));
    }

    [Fact]
    public async Task FindDocumentsPagesAcrossStorePages()
    {
        await using var database = CreateDatabase();
        // Large documents are 2, 5 and 6, with non-matching small ones before and between them.
        foreach (var (id, size) in new[] { (1, "small"), (2, "large"), (3, "small"), (4, "small"), (5, "large"), (6, "large") })
        {
            await database.AddDocumentAsync(NewDocument(TypeA, new JsonObject { ["color"] = "red", ["size"] = size }, Id(id)));
        }

        var filter = new JsonObject { ["color"] = "red", ["size"] = "large" };

        // pageSize counts matching documents: Ids 1, 3 and 4 are passed over and the page still
        // fills with Id(2) and Id(5).
        var first = await database.FindDocumentsAsync(filter, pageSize: 2).Select(d => d.Id).ToArrayAsync();
        // lastId continues after the last id of the previous page, here Id(5), leaving only Id(6).
        var second = await database.FindDocumentsAsync(filter, lastId: first[^1], pageSize: 2).Select(d => d.Id).ToArrayAsync();

        Assert.Equal(new[] { Id(2), Id(5) }, first);
        Assert.Equal(new[] { Id(6) }, second);
    }

    [Fact]
    public async Task RelationsAreAddedListedFollowedAndRemoved()
    {
        await using var database = CreateDatabase();
        var parent = NewDocument(TypeA, new JsonObject { ["name"] = "parent" });
        var child = NewDocument(TypeA, new JsonObject { ["name"] = "child" });
        await database.AddDocumentAsync(parent);
        await database.AddDocumentAsync(child);

        await database.AddRelationAsync(new Relation { SourceId = parent.Id, TypeId = Contains, TargetId = child.Id });

        // A separately built relation is compared, so the assertions pass only if Relation
        // equality compares its three ids rather than references.
        var expected = new Relation { SourceId = parent.Id, TypeId = Contains, TargetId = child.Id };
        // A relation is listed both for its target and for its source.
        Assert.Equal(new[] { expected }, await database.GetRelationsForDocumentAsync(child.Id).ToListAsync());
        Assert.Equal(new[] { expected }, await database.GetRelationsForDocumentAsync(parent.Id).ToListAsync());
        Assert.Equal(new[] { "child" }, await database.GetTargetDocumentsAsync(parent.Id, Contains).Select(d => d.GetValueOrDefault<string>("name")).ToListAsync());
        // Following targets is filtered by relation type, and no link of type TypeB exists.
        Assert.Empty(await database.GetTargetDocumentsAsync(parent.Id, TypeB).ToListAsync());

        await database.RemoveRelationAsync(parent.Id, Contains, child.Id);
        Assert.Empty(await database.GetRelationsForDocumentAsync(child.Id).ToListAsync());

        // The three-Guid overload with a target id that was never stored is rejected as a foreign
        // key failure.
        var missing = await Assert.ThrowsAsync<DatabaseException>(() => database.AddRelationAsync(parent.Id, Contains, Guid.NewGuid()));
        Assert.Equal(DatabaseError.ForeignKeyConstraintFailed, missing.Error);
    }

    [Fact]
    public async Task DeleteReferenceTargetRemovesSubtreeButKeepsSharedDocuments()
    {
        await using var database = CreateDatabase();
        var ids = new Dictionary<string, Guid>();
        // Builds root to folder to item, with shared reachable both from folder and from other.
        foreach (var name in new[] { "root", "folder", "item", "shared", "other" })
        {
            var document = NewDocument(TypeA, new JsonObject { ["name"] = name });
            await database.AddDocumentAsync(document);
            ids[name] = document.Id;
        }

        await database.AddRelationAsync(ids["root"], Contains, ids["folder"]);
        await database.AddRelationAsync(ids["folder"], Contains, ids["item"]);
        await database.AddRelationAsync(ids["folder"], Contains, ids["shared"]);
        await database.AddRelationAsync(ids["other"], Contains, ids["shared"]);

        // other has no link to folder, so the call fails; the next two lines show that nothing was
        // removed.
        await Assert.ThrowsAsync<InvalidOperationException>(() => database.DeleteReferenceTargetAsync(ids["other"], ids["folder"]));
        Assert.NotNull(await database.GetDocumentByIdAsync(ids["item"]));
        Assert.Single(await database.GetRelationsForDocumentAsync(ids["root"]).ToListAsync());

        // Removes root's link to folder and deletes folder and item, which were reachable only
        // through it; shared is kept because other still links to it.
        await database.DeleteReferenceTargetAsync(ids["root"], ids["folder"]);

        Assert.Null(await database.GetDocumentByIdAsync(ids["folder"]));
        Assert.Null(await database.GetDocumentByIdAsync(ids["item"]));
        Assert.NotNull(await database.GetDocumentByIdAsync(ids["shared"]));
        // Only the link from other to shared remains; folder's link to shared went with folder.
        Assert.Equal(new[] { new Relation { SourceId = ids["other"], TypeId = Contains, TargetId = ids["shared"] } },
            await database.GetRelationsForDocumentAsync(ids["shared"]).ToListAsync());
        Assert.Empty(await database.GetRelationsForDocumentAsync(ids["root"]).ToListAsync());
    }

    [Fact]
    public async Task FailedOperationsRollBack()
    {
        await using var database = CreateDatabase();
        var root = NewDocument(TypeA, new JsonObject { ["name"] = "root" });
        var folder = NewDocument(TypeA, new JsonObject { ["name"] = "folder" });
        await database.AddDocumentAsync(root);
        await database.AddDocumentAsync(folder);

        var duplicate = NewDocument(TypeA, new JsonObject { ["name"] = "duplicate" }, folder.Id);
        // Adding a second document with folder's id fails with a unique constraint error.
        var exception = await Assert.ThrowsAsync<DatabaseException>(() => database.AddDocumentAsync(duplicate));
        Assert.Equal(DatabaseError.UniqueConstraintFailed, exception.Error);
        // The failed add left no document behind, and the stored folder keeps its content.
        Assert.Empty(await database.FindDocumentsAsync(new JsonObject { ["name"] = "duplicate" }).ToListAsync());
        Assert.Equal("folder", (await database.GetDocumentByIdAsync(folder.Id))!.GetValueOrDefault<string>("name"));

        var item = NewDocument(TypeA, new JsonObject { ["name"] = "item" });
        await database.AddDocumentAsync(item);
        await database.AddRelationAsync(root.Id, Contains, folder.Id);
        await database.AddRelationAsync(folder.Id, Contains, item.Id);
        // A second relation, of type TypeB, gives folder a second link to item, which is what
        // makes the delete below fail.
        await database.AddRelationAsync(new Relation { SourceId = folder.Id, TypeId = TypeB, TargetId = item.Id });

        // The item is reached twice from the folder, so the delete fails after it has removed the root's link.
        await Assert.ThrowsAsync<InvalidOperationException>(() => database.DeleteReferenceTargetAsync(root.Id, folder.Id));

        // root's link is back and folder still exists, so the removal made before the failure was
        // rolled back.
        Assert.Single(await database.GetRelationsForDocumentAsync(root.Id).ToListAsync());
        Assert.NotNull(await database.GetDocumentByIdAsync(folder.Id));
        // A later add still succeeds, so the database stays usable after the rollback.
        await database.AddDocumentAsync(NewDocument(TypeA, new JsonObject { ["name"] = "after" }));
    }

    [Fact]
    public async Task ConfigurationIsSetReplacedAndRead()
    {
        await using var database = CreateDatabase();

        // A key that was never set reads as null.
        Assert.Null(await database.GetConfigurationAsync("missing"));
        // Setting returns 1 both when the key is new and when its value is replaced.
        Assert.Equal(1, await database.SetConfigurationAsync("key", [1, 2]));
        Assert.Equal(1, await database.SetConfigurationAsync("key", [3]));
        // The second value replaced the first completely rather than being merged with it.
        Assert.Equal(new byte[] { 3 }, await database.GetConfigurationAsync("key"));
    }

    [Fact]
    public void AesContentSerializerRoundTripsAndRejectsBadInput()
    {
        var key = RandomNumberGenerator.GetBytes(32);
        // The serializer is given a 32-byte key.
        var serializer = new AesContentSerializer(key);
        var content = new JsonObject { ["name"] = "secret" };

        var bytes = serializer.Serialize(content);

        // The serialized bytes do not contain the plain text of the content.
        Assert.DoesNotContain("secret", System.Text.Encoding.UTF8.GetString(bytes));
        Assert.Equal("secret", (string?)serializer.Deserialize(bytes)["name"]);
        // Bytes sealed under one key fail to deserialize under another, and the failure is raised
        // as InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new AesContentSerializer(RandomNumberGenerator.GetBytes(32)).Deserialize(bytes));
        var wrongVersion = (byte[])bytes.Clone();
        // Changing the first byte to 2 must make deserialization fail with the same exception
        // type.
        wrongVersion[0] = 2;
        Assert.Throws<InvalidOperationException>(() => serializer.Deserialize(wrongVersion));
        // Empty input is rejected the same way.
        Assert.Throws<InvalidOperationException>(() => serializer.Deserialize([]));
    }
}
