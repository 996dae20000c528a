using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RenteTo.Athenaeum.Logging
{
  /// <summary>
  /// Provides a concrete implementation of <see cref="ILogService"/> responsible for distributing and servicing one or more <see cref="ILogWriter"/> targets per <code>LogEntry</code> posted to the logger service.
  /// </summary>
  public class LogService : ILogService, ILogWriter, IDisposable
  {
    #region Fields

    private readonly ConcurrentQueue<LogEntry> queue;
    private readonly AutoResetEvent signal;
    private readonly ManualResetEvent started;
    private readonly Thread thread;
    private int disposed;

    // logging
    private List<RegisteredWriter> writers;
    private readonly object writersLock = new object();

    #endregion Fields

    #region Constructors

    public LogService()
    {
      queue
          = new ConcurrentQueue<LogEntry>();

      started
          = new ManualResetEvent(false);

      signal
          = new AutoResetEvent(false);

      writers
          = new List<RegisteredWriter>();

      // As a background thread it does not keep the process alive, so queued entries are lost if
      // Dispose is never called.
      thread
          = new Thread(ProcessQueue)
                {
                    Name = "LogService",
                    IsBackground = true
                };

      thread.Start();

      // The constructor blocks until the worker loop has started.
      started.WaitOne();
    }

    /// <summary>
    /// Destroys the instance that has been created and releases its references.
    /// </summary>
    ~LogService()
    {
      // Finalizer calls Dispose(false)
      Dispose(false);
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources of the object that has been created and releases all of its references.
    /// </summary>
    public void Dispose()
    {
      // Implement IDisposable.
      // Do not make this method virtual.
      // A derived class should not be able
      // to override this method.

      // Cleaning and freeing object.

      Dispose(true);

      // This object will be checked for cleanup, so suppress finalizer will not be necessary.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Registers the specified <see cref="ILogWriter">log writer</see> to receive zero or more new <code>LogEntry</code> instances with the specified <see cref="Enum">severity</see> and <see cref="Enum">category</see>.
    /// </summary>
    /// <param name="writer">See <see cref="ILogWriter"/>.</param>
    /// <param name="severity">See <see cref="Enum">Enum</see> For AssemblyQualifiedName <code>RenteTo.Athenaeum.Logging.LogSeverity</code>.</param>
    /// <param name="category">See <see cref="Enum">Enum</see> For AssemblyQualifiedName <code>RenteTo.Athenaeum.Logging.LogCategory</code>.</param>
    public void Register(ILogWriter writer, Enum severity, Enum category)
    {
      #region Should Be Guarded By Host, Defensive Check Only

      if (writer == null)
      {
        throw new ArgumentNullException("writer");
      }

      #endregion Should Be Guarded By Host, Defensive Check Only

      // The list is replaced rather than changed in place, so a foreach already running on the
      // worker keeps its own snapshot instead of throwing. The lock keeps two replacements from
      // starting from the same old list.
      lock (writersLock)
      {
        writers
            = new List<RegisteredWriter>(writers)
                  {
                      new RegisteredWriter(writer,
                                           (LogSeverity)Enum.ToObject(typeof(LogSeverity), severity),
                                           (LogCategory)Enum.ToObject(typeof(LogCategory), category))
                  };
      }
    }

    /// <summary>
    /// Releases the specified <see cref="ILogWriter">log writer</see> from bound communication registration preventing it from receiving zero or more new <code>LogEntry</code>instances.
    /// </summary>
    /// <param name="writer">See <see cref="ILogWriter"/>.</param>
    public void Unregister(ILogWriter writer)
    {
      if (writer != null)
      {
        // This builds a new list for the same reason as Register. Every registration of this
        // writer is removed.
        lock (writersLock)
        {
          writers
              = writers.Where(w => w.Writer != writer).ToList();
        }
      }
    }

    /// <summary>
    /// Posts the specified log message entry to the listening application loop. Target <see cref="ILogWriter">log writer(s)</see> observe the specified <see cref="Enum">severity</see> and <see cref="Enum">category</see> constraints.
    /// </summary>
    /// <param name="entry">See <see cref="LogEntry"/>.</param>
    public void Write(LogEntry entry)
    {
      if (entry == null)
      {
        // Null entries are dropped without notice.
        return;
      }

      queue.Enqueue(entry);

      signal.Set();
    }

    /// <summary>
    /// Performs the release process required by <see cref="IDisposable"/>.
    /// Disposes any managed objects instantiated by the instance.
    /// </summary>
    /// <param name="disposing">true if user invoked Dispose() to perform cleanup.</param>
    protected virtual void Dispose(bool disposing)
    {
      // The finalizer path does nothing, so the worker is only stopped by an explicit Dispose. The
      // exchange lets only the first Dispose call continue.
      if (!disposing || Interlocked.Exchange(ref disposed, 1) != 0)
      {
        return;
      }

      // The flag is already set, so this wake lets the worker drain what is queued, see the flag
      // and exit.
      signal.Set();

      thread.Join();

      // The handles are disposed only after Join, so the worker never waits on a disposed event.
      started.Dispose();

      signal.Dispose();
    }

    private void ProcessQueue()
    {
      while (disposed == 0)
      {
        started.Set();

        // Several Set calls made before this wait count as one wake, so the inner loop must drain
        // everything queued.
        signal.WaitOne();

        LogEntry entry;

        while (queue.TryDequeue(out entry))
        {
          var severity = (LogSeverity)Enum.ToObject(typeof(LogSeverity), entry.Severity);
          var category = (LogCategory)Enum.ToObject(typeof(LogCategory), entry.Category);

          // A writer registered under LogCategory.None receives every category. A writer
          // registered at severity value 2 receives entries of value 2 and above.
          foreach (var registry
              in writers.Where(registry
                               => ((registry.Category == LogCategory.None)
                                   || (registry.Category == category))
                                  && (registry.Severity <= severity)))
          {
            // A writer that throws must not end the worker, nor keep the entry from the other writers.
            try
            {
              registry.Writer.Write(entry);
            }
            catch (Exception)
            {
            }
          }
        }
      }
    }

    #endregion Methods

    #region Nested Types

    private sealed class RegisteredWriter
    {
      #region Constructors

      public RegisteredWriter(ILogWriter writer, LogSeverity severity, LogCategory category)
      {
        Writer = writer;
        Severity = severity;
        Category = category;
      }

      #endregion Constructors

      #region Properties

      public LogCategory Category { get; }

      public LogSeverity Severity { get; }

      public ILogWriter Writer { get; }

      #endregion Properties
    }

    #endregion Nested Types
  }
}
