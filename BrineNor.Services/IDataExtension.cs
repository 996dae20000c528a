/*
 * Runs against each database after it is created or opened, adding needed content.
 */
using System.Threading;
using System.Threading.Tasks;
using BrineNor.Data.Abstractions;

namespace BrineNor.Services
{
    public interface IDataExtension
    {
        Task InitializeDatabaseAsync(IDatabase database, CancellationToken cancellationToken = default);
    }
}
