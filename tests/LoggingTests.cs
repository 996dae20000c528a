/*
 * Exercises the logging library: LogService passing entries to each registered writer by minimum
 * severity and category, FileLogWriter's line layout and framed exception details, LogEntry adding
 * environment data to an exception only once, and the ILogWriter extension methods' default
 * severity and category. CollectingWriter records entries for assertions, and ThrowingWriter fails
 * on every write.
 */
using RenteTo.Athenaeum.Logging;
using Xunit;

namespace BrineNor.Tests;

public class LoggingTests
{
    /// <summary>
    /// A separate enum passed where LogService expects a category, next to LogCategory.None.
    /// </summary>
    private enum TestCategory
    {
        Storage = 1,
        Network = 2
    }

    private sealed class CollectingWriter : ILogWriter
    {
        public List<LogEntry> Entries { get; } = new();

        public void Write(LogEntry entry) => Entries.Add(entry);
    }

    private sealed class ThrowingWriter : ILogWriter
    {
        public void Write(LogEntry entry) => throw new IOException("disk full");
    }

    [Fact]
    public void LogServiceHandsEntriesToMatchingWritersUntilUnregistered()
    {
        var all = new CollectingWriter();
        var errorsOnly = new CollectingWriter();
        var storageOnly = new CollectingWriter();
        var removed = new CollectingWriter();

        using (var service = new LogService())
        {
            // Registered first, before every collecting writer; those writers still receive all
            // entries, so its failure neither stops delivery nor escapes from Write.
            service.Register(new ThrowingWriter(), LogSeverity.Information, LogCategory.None);
            service.Register(all, LogSeverity.Information, LogCategory.None);
            // The severity works as a minimum: this writer gets only the Error entry.
            service.Register(errorsOnly, LogSeverity.Error, LogCategory.None);
            // Needs both Warning or higher and the Storage category: the Storage info is below the
            // level and the error is Network, leaving only the warning.
            service.Register(storageOnly, LogSeverity.Warning, TestCategory.Storage);
            service.Register(removed, LogSeverity.Information, LogCategory.None);
            // An unregistered writer receives nothing written after the call.
            service.Unregister(removed);

            service.Write(new LogEntry(DateTime.UtcNow, LogSeverity.Information, TestCategory.Storage, null, "info"));
            service.Write(new LogEntry(DateTime.UtcNow, LogSeverity.Warning, TestCategory.Storage, null, "warning"));
            service.Write(new LogEntry(DateTime.UtcNow, LogSeverity.Error, TestCategory.Network, null, "error"));
        }

        // Checked after the using block, once Dispose has returned; with LogCategory.None every
        // category reaches the writer.
        Assert.Equal(new[] { "info", "warning", "error" }, all.Entries.Select(e => e.Message));
        Assert.Equal(new[] { "error" }, errorsOnly.Entries.Select(e => e.Message));
        Assert.Equal(new[] { "warning" }, storageOnly.Entries.Select(e => e.Message));
        Assert.Empty(removed.Entries);
    }

    [Fact]
    public void FileLogWriterWritesTabSeparatedLineAndFramedExceptionDetails()
    {
        var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "log.txt");
        var writer = new FileLogWriter(fileName);
        var time = new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Utc);

        writer.Write(new LogEntry(time, LogSeverity.Warning, LogCategory.None, null, "plain"));
        writer.Write(new LogEntry(time, LogSeverity.Error, LogCategory.None, new InvalidOperationException("boom"), "failed"));

        var lines = File.ReadAllLines(fileName);
        // Fields are time, category, severity and message separated by tabs; the UTC time is
        // written with no zone suffix.
        Assert.Equal("2024-03-05T14:30:00\tNone\tWarning\tplain", lines[0]);
        Assert.Equal("2024-03-05T14:30:00\tNone\tError\tfailed", lines[1]);
        // The exception details are framed by lines of 80 dashes, with each detail indented four
        // spaces.
        Assert.Equal(new string('-', 80), lines[2]);
        Assert.Contains("    Exception type: System.InvalidOperationException", lines);
        Assert.Contains("    Exception message: boom", lines);
        Assert.Equal(new string('-', 80), lines.Last(l => l.Length > 0));
        Directory.Delete(Path.GetDirectoryName(fileName)!, true);
    }

    [Fact]
    public void EnvironmentInfoIsAddedToTheExceptionOnce()
    {
        var exception = new InvalidOperationException("broken");

        LogEntry.AppendEnvironmentInfo(exception);
        LogEntry.AppendEnvironmentInfo(exception);

        var keys = new[] { "AppDomainName", "BaseDirectory", "EntryAssembly", "MachineName", "ThreadIdentity", "TimeStamp", "WindowsIdentity" };
        // Two calls still give exactly these seven keys, so the second call adds nothing and does
        // not fail on keys already present.
        Assert.Equal(keys.Select(key => "Environment." + key), exception.Data.Keys.Cast<string>().Order());
    }

    [Fact]
    public void WriterExtensionsDefaultSeverityAndCategory()
    {
        var writer = new CollectingWriter();
        var exception = new InvalidOperationException("broken");

        writer.Write("message");
        // An exception alone is logged at Error, with its message as the entry's message.
        writer.Write(exception);
        // The message is used as a composite format string, so {0} becomes 7.
        writer.Write(LogSeverity.Warning, "format {0}", new object[] { 7 });

        Assert.Equal(LogSeverity.Information, writer.Entries[0].Severity);
        Assert.Equal(LogCategory.None, writer.Entries[0].Category);
        Assert.Null(writer.Entries[0].Exception);
        Assert.Equal(LogSeverity.Error, writer.Entries[1].Severity);
        Assert.Equal(LogCategory.None, writer.Entries[1].Category);
        Assert.Same(exception, writer.Entries[1].Exception);
        Assert.Equal("broken", writer.Entries[1].Message);
        Assert.Equal(LogSeverity.Warning, writer.Entries[2].Severity);
        Assert.Equal("format 7", writer.Entries[2].Message);
        // The extension methods check the writer and throw ArgumentNullException for null.
        Assert.Throws<ArgumentNullException>(() => ((ILogWriter)null!).Write("message"));
    }
}
