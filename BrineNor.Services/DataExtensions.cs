using System;
using BrineNor.Data.Abstractions;
using BrineNor.Data.Abstractions.Schema;

namespace BrineNor.Services
{
    /// <summary>
    /// Provides extension methods for application data classes.
    /// </summary>
    public static class DataExtensions
    {
        /// <summary>
        /// Gets the name of the <see cref="Document"/>.
        /// </summary>
        /// <param name="document">The source <see cref="Document"/></param>
        /// <returns>The document name.</returns>
        public static string? GetName(this Document document)
        {
            // Reads the ".name" content key. It is the same key SetName writes and the key the
            // schema documents in BrowserDataExtension are created with.
            return document != null ? document.GetValueOrDefault<string?>(".name") : throw new ArgumentNullException(nameof(document));
        }

        /// <summary>
        /// Gets the root folder <see cref="Document"/> for the specified <paramref name="database"/>.
        /// </summary>
        /// <param name="database"></param>
        /// <returns></returns>
        public static Document GetRoot(this IDatabase database)
        {
            // Blocks the calling thread until the async lookup finishes. The root folder is the
            // document whose id is SystemIds.System.
            return database != null ? database.GetDocumentByIdAsync(SystemIds.System).GetAwaiter().GetResult() : throw new ArgumentNullException(nameof(database));
        }

        /// <summary>
        /// Sets the value of the <see cref="Document"/> name.
        /// </summary>
        /// <param name="document">The source <see cref="Document"/>.</param>
        /// <param name="value">The document name.</param>
        public static void SetName(this Document document, string? value)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // A null value is stored as given, under the same key GetName reads.
            document.SetValue(".name", value);
        }
    }
}
