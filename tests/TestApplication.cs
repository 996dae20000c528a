using BrineNor.Security.Windows;
using BrineNor.Services;
using BrineNor.Services.Schema;

namespace BrineNor.Tests;

/// <summary>
/// Builds the services as the application does, with the user's data and settings folders in a temporary folder.
/// </summary>
internal static class TestApplication
{
    static TestApplication()
    {
        Folder = Path.Combine(Path.GetTempPath(), "back-end-tests-" + Guid.NewGuid().ToString("N"));
        // The folders must exist, or GetFolderPath gives an empty path.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Folder, "data")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Folder, "config")).FullName);
        KeyManager = new DpapiKeyManager();
    }

    public static string Folder { get; }

    public static DpapiKeyManager KeyManager { get; }

    public static DatabaseManager CreateManager(params IDataImporter[] importers) =>
        new([new SqliteDataSource(KeyManager)], importers, [new BrowserDataExtension()]);

    public static Uri NewDatabaseUri() => new(Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".db"));
}
