using System;
using System.Threading.Tasks;
using BrineNor.Data.Abstractions;

namespace BrineNor.Services
{
    /// <summary>
    /// Interface for importing data from a source into the specified destination target.
    /// </summary>
    public interface IDataImporter
    {
        /// <summary>
        /// Lets a caller test whether a source location is supported before passing it to
        /// ImportAsync.
        /// </summary>
        bool CanImport(Uri location);

        Task ImportAsync(Uri source, IDatabase destination, Document root);
    }
}
