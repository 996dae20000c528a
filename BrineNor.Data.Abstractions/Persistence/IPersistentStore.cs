namespace BrineNor.Data.Abstractions.Persistence;

/// <summary>
/// The tables of a document database and the transaction that spans them. Transactions nest: only the outermost
/// commit or rollback takes effect.
/// </summary>
public interface IPersistentStore : IDisposable, IAsyncDisposable
{
    IChangeLogRepository ChangeLog { get; }

    IConfigurationRepository Configuration { get; set; }

    IDocumentRepository Documents { get; }

    IHashRepository Hashes { get; }

    IRelationRepository Relations { get; }

    Task BeginTransactionAsync(CancellationToken cancellationToken = default);

    Task CommitTransactionAsync(CancellationToken cancellationToken = default);

    Task RollbackTransactionAsync(CancellationToken cancellationToken = default);
}
