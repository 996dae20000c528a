// Plays the desktop application's part: builds the database manager as the application does, opens or creates a
// database, imports an older RDF file under its root, prints the documents under the root and closes the database.
using System.Security;
using BrineNor.Data.Abstractions;
using BrineNor.Data.Rdf;
using BrineNor.Security.Windows;
using BrineNor.Services;
using BrineNor.Services.Schema;
using BrineNor.ViewModels.Contracts;
using RenteTo.Athenaeum.Logging;

if (args.Length is < 1 or > 2)
{
    Console.Error.WriteLine("Usage: <database file> [file to import]");
    return 2;
}

// On Windows these folders always exist; elsewhere GetFolderPath gives an empty path until they do.
Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

var log = new LogService();
var logWriter = new FileLogWriter(typeof(ConsoleDialogService).Assembly, false);
log.Register(logWriter, LogSeverity.Information, LogCategory.None);

var manager = new DatabaseManager(
    [new SqliteDataSource(new DpapiKeyManager())],
    [new RdfDataImporter(new ConsoleDialogService())],
    [new BrowserDataExtension()]);
manager.PasswordRequest += (_, e) =>
{
    Console.Write("The key of this database is missing. Recovery password: ");
    e.Password = Console.ReadLine();
};

try
{
    var location = new Uri(Path.GetFullPath(args[0]));
    IDatabase database;
    if (File.Exists(location.LocalPath))
    {
        database = await manager.OpenAsync(location);
        Report("Opened " + location.LocalPath);
    }
    else
    {
        database = await manager.CreateAsync(location);
        Report("Created " + location.LocalPath);
    }

    var settings = ApplicationSettings.Load();
    settings.Recent.Remove(location.LocalPath);
    settings.Recent.Insert(0, location.LocalPath);
    settings.Save();

    if (args.Length == 2)
    {
        var source = new Uri(Path.GetFullPath(args[1]));
        await manager.ImportAsync(source, database, database.GetRoot());
        Report("Imported " + source.LocalPath);
    }

    await PrintAsync(database, database.GetRoot(), 0);
    await manager.CloseAsync(database);
    log.Write("Closed " + location.LocalPath);
    return 0;
}
catch (Exception exception)
{
    log.Write(exception);
    Console.Error.WriteLine(exception.Message);
    return 1;
}
finally
{
    log.Dispose();
    Console.WriteLine("Log: " + logWriter.FileName);
}

// Each step is logged and shown.
void Report(string message)
{
    log.Write(message);
    Console.WriteLine(message);
}

static async Task PrintAsync(IDatabase database, Document document, int depth)
{
    Console.WriteLine($"{new string(' ', depth * 2)}{document.GetName()} {document.Content.ToJsonString()}");
    await foreach (var child in database.GetTargetDocumentsAsync(document.Id, BrowserIds.Contains))
    {
        await PrintAsync(database, child, depth + 1);
    }
}

/// <summary>
/// Asks for the password of an encrypted file on the console.
/// </summary>
internal sealed class ConsoleDialogService : IDialogService
{
    public SecureString? ShowPasswordDialog(string message)
    {
        Console.Write(message + " ");
        var line = Console.ReadLine();
        if (string.IsNullOrEmpty(line))
        {
            return null;
        }

        var password = new SecureString();
        password.AppendString(line);
        return password;
    }
}
