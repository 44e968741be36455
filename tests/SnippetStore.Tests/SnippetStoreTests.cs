using Microsoft.Win32;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoStandIn;
using SnippetStore.CompressionClass;
using SnippetStore.ConnectionClass;
using SnippetStore.MongoClass;
using SnippetStore.RegistryClass;
using SnippetStore.SnipDatabase;
using SnippetStore.SnipFunctions;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SnippetStore.Tests;

/// <summary>
/// xUnit builds this once for the test class through IClassFixture and disposes it after the last
/// test, so the server outlives each test instance.
/// </summary>
public sealed class ServerFixture : IDisposable
{
    public MongoStandInServer Server { get; } = new MongoStandInServer();

    public void Dispose() => Server.Dispose();
}

/// <summary>
/// Each test empties the database on the stand-in server and points MongoConStringLocal at it,
/// as Settings does on a user's machine.
/// </summary>
public class SnippetStoreTests : IClassFixture<ServerFixture>
{
    private readonly ConnectionManagement conMgmnt = new ConnectionManagement();
    private readonly IMongoCollection<SnippetDatabase> snippets;

    public SnippetStoreTests(ServerFixture fixture)
    {
        // The key is written before any collection is fetched, so every test, including one that
        // left the key pointing elsewhere, starts on this server.
        RegistryManagement.WriteStringRegistryKey("MongoConStringLocal", fixture.Server.ConnectionString);
        snippets = conMgmnt.GetCollection<SnippetDatabase>("SnippetStore-wpf-comp");
        // xUnit makes a new instance for each test, so this empty filter clears both collections
        // before every test.
        snippets.DeleteMany(Builders<SnippetDatabase>.Filter.Empty);
        conMgmnt.GetCollection<Languages>("Languages").DeleteMany(Builders<Languages>.Filter.Empty);
    }

    /// <summary>
    /// Each snippet's code is the compressed UTF-8 of "code of " plus its name, so "Orphan" stores
    /// "code of Orphan" and tests can decompress and compare.
    /// </summary>
    private static SnippetDatabase Snippet(string? language, string name, params string[] keywords) => new SnippetDatabase
    {
        SnipLanguage = language,
        SnipName = name,
        SnipKeywords = keywords.ToList(),
        SnipCode = CompressionManagement.Compress(Encoding.UTF8.GetBytes($"code of {name}")),
        SnipCreatedDate = DateTime.Now
    };

    [Fact]
    public void StartGroupsStoredSnippetsByLanguageAndLeavesOutThoseWithout()
    {
        snippets.InsertMany(new[] { Snippet("C#", "LINQ join"), Snippet("SQL", "Upsert"), Snippet("C#", "Async loop"), Snippet(null, "Orphan") });

        // An empty filter text with the false flag loads from the database; the null list is only
        // read when filtering.
        var tree = new Tree().BuildSnippetGroupByLanguage("", null!, false);

        Assert.Equal(new[] { "C#", "SQL" }, tree.Select(g => g.Language));
        // C# keeps insertion order, "LINQ join" before "Async loop", not alphabetical order, and
        // the null-language "Orphan" appears in no group.
        Assert.Equal(new[] { "LINQ join", "Async loop" }, tree[0].Snippets.Select(s => s.SnipName));
    }

    [Fact]
    public void StartGivesNoTreeWhenNoServerAnswers()
    {
        // Port 0 lets the OS pick a free port; stopping the listener leaves nothing on it, so
        // connections there are refused.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var deadPort = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // The working string is kept so the last assertion can ping the live server explicitly;
        // the key itself stays on the dead port until the next constructor rewrites it.
        var workingString = RegistryManagement.ReadStringRegistryKey("MongoConStringLocal");
        RegistryManagement.WriteStringRegistryKey("MongoConStringLocal", $"mongodb://127.0.0.1:{deadPort}/?directConnection=true");

        Assert.Null(new Tree().BuildSnippetGroupByLanguage("", null!, false));
        // Null is expected to fall back to the registry string, which now names the dead port.
        Assert.False(conMgmnt.PingConnection(null));
        Assert.True(conMgmnt.PingConnection(workingString));
    }

    [Fact]
    public void FilterKeepsSnippetsWhoseNameOrKeywordHoldsTheTextInAnyCase()
    {
        snippets.InsertMany(new[] { Snippet("C#", "Quick sort", "array"), Snippet("C#", "Hash map", "Dictionary"), Snippet("Python", "Bubble", "SORTING") });
        var tree = new Tree();
        var loaded = tree.BuildSnippetGroupByLanguage("", null!, false);

        // "Sort" matches "Quick sort" by name and "Bubble" by its keyword "SORTING" regardless of
        // case; "Hash map" and "Dictionary" hold neither.
        var filtered = tree.BuildSnippetGroupByLanguage("Sort", loaded, true);

        Assert.Equal(new[] { "Quick sort", "Bubble" }, filtered.SelectMany(g => g.Snippets).Select(s => s.SnipName));
        // Filtering must leave the loaded list untouched: both C# snippets are still in it.
        Assert.Equal(2, loaded.SelectMany(g => g.Snippets).Count(s => s.SnipLanguage == "C#"));
    }

    [Fact]
    public async Task SnippetIsAddedViewedEditedAndDeleted()
    {
        var store = new MongoSnipStore(snippets);
        var snippet = Snippet("C#", "Retry policy", "polly");
        await store.AddSnippetAsync(snippet);
        await store.AddSnippetAsync(Snippet("C#", "Other"));

        var id = await store.GetMongoIdFromSnipetNameAsync("Retry policy");
        // This relies on the id being set on the very object passed to AddSnippetAsync.
        Assert.Equal(snippet.Id, id);
        Assert.Null(await store.GetMongoIdFromSnipetNameAsync("Missing"));
        Assert.Equal("code of Retry policy", Encoding.UTF8.GetString(await CompressionManagement.Decompress(await store.GetCodeSnipetByIdAsync(id!))));

        await store.IncreaseViewAsync(id!);
        await store.IncreaseViewAsync(id!);
        var edit = Snippet(null, "ignored", "polly", "resilience");
        // The edit carries a different name and null language; the assertions below expect only
        // keywords and code to be taken from it.
        await store.SaveModifyAsync(edit, id!);

        var stored = snippets.Find(s => s.Id == id).Single();
        Assert.Equal(2, stored.NoOfView);
        Assert.Equal("Retry policy", stored.SnipName);
        Assert.Equal(new[] { "polly", "resilience" }, stored.SnipKeywords);
        Assert.Equal("code of ignored", Encoding.UTF8.GetString(await CompressionManagement.Decompress(stored.SnipCode)));
        // Two increments give 2 on the target only; the other snippet stays at 0.
        Assert.Equal(0, snippets.Find(s => s.SnipName == "Other").Single().NoOfView);

        await store.DropDataByIdAsync(id!);
        Assert.Equal(new[] { "Other" }, store.GetSnipets().Select(s => s.SnipName));
    }

    [Fact]
    public async Task LanguagesAreListedByName()
    {
        // Raw documents with the stored field name check that MongoLanguage maps "Programming
        // language" back to names.
        conMgmnt.GetCollection<BsonDocument>("Languages").InsertMany(new[] { new BsonDocument("Programming language", "C#"), new BsonDocument("Programming language", "Go") });

        var languages = await new MongoLanguage(conMgmnt.GetCollection<Languages>("Languages")).GetLanguagesAsync();

        Assert.Equal(new[] { "C#", "Go" }, languages);
    }

    [Fact]
    public void CatalogueStatisticsDescribeWhatIsStored()
    {
        var first = Snippet("C#", "One");
        snippets.InsertMany(new[] { first, Snippet("C#", "Two") });
        conMgmnt.GetCollection<BsonDocument>("Languages").InsertOne(new BsonDocument("Programming language", "C#"));
        // Both snippets have three-letter names, so the data size is expected near twice this one
        // document's BSON length.
        var documentSize = first.ToBsonDocument().ToBson().Length;

        var stats = new MongoStat(conMgmnt.GetDatabase()).DatabaseStat();

        Assert.Equal("SnippetStore-wpf-comp", stats[0].AsString);
        Assert.Equal(2, stats[1].ToInt64());
        Assert.InRange(stats[2].ToInt64(), 2 * documentSize - 4, 2 * documentSize + 80);
        Assert.Equal(stats[2].ToInt64(), stats[3].ToInt64());
        Assert.True(stats[4].ToInt64() > 0);
        // The assertions require index 3 to equal index 2 and index 5 to be the sum of indexes 3
        // and 4; index 6 is 3 with two snippets and one language stored.
        Assert.Equal(stats[3].ToInt64() + stats[4].ToInt64(), stats[5].ToInt64());
        Assert.Equal(3, stats[6].ToInt64());
    }

    [Fact]
    public async Task StoredDocumentsHaveTheNamesThatABackupRestoreAccepts()
    {
        await new MongoSnipStore(snippets).AddSnippetAsync(Snippet("C#", "Backup me"));
        conMgmnt.GetCollection<Languages>("Languages").InsertOne(new Languages { Language = "C#" });

        var snippetDocument = conMgmnt.GetCollection<BsonDocument>("SnippetStore-wpf-comp").Find(new BsonDocument()).Single();
        var languageDocument = conMgmnt.GetCollection<BsonDocument>("Languages").Find(new BsonDocument()).Single();

        // Both sides are sorted, so field order does not matter but each stored name must match
        // exactly, spaces included.
        Assert.Equal(new[] { "_id", "Programming language", "Snippet name", "Keywords", "Short description", "Code snippet", "Issue date", "Number of view" }.Order(), snippetDocument.Names.Order());
        Assert.Equal(new[] { "_id", "Programming language" }, languageDocument.Names);
        // The id must be stored as a BSON ObjectId, not as a string.
        Assert.IsType<BsonObjectId>(snippetDocument["_id"]);
    }

    [Fact]
    public void RegistryReadersFallBackToArialTwelveAndWhite()
    {
        // With none of these values written yet, the readers are expected to return Arial 12 and
        // white.
        Assert.Equal(("Arial", 12.0), RegistryManagement.ReadEmbeddedFontFamilyType());
        Assert.Equal((255, 255, 255), RegistryManagement.ReadCodeBoxColor());
        RegistryManagement.WriteCodeBoxColor((30, 30, 46));
        Assert.Equal((30, 30, 46), RegistryManagement.ReadCodeBoxColor());

        // A non-numeric FontSize written straight into the registry must make the reader fall back
        // to Arial 12 for both values rather than throw.
        Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SnippetStore-wpf\FontSettings").SetValue("FontSize", "large");
        Assert.Equal(("Arial", 12.0), RegistryManagement.ReadFontFamilyType());

        RegistryManagement.WriteFontFamilyType("Consolas", 15);
        // The integer size written comes back as the double 15.0.
        Assert.Equal(("Consolas", 15.0), RegistryManagement.ReadFontFamilyType());
    }
}
