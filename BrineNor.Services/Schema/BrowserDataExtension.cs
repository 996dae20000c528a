/*
 * Adds the browser schema to a database: a Folder document type and a Contains relation type, each
 * stored under a fixed id from BrowserIds.
 */
using System;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using BrineNor.Data.Abstractions;
using BrineNor.Data.Abstractions.Schema;

namespace BrineNor.Services.Schema
{
    public class BrowserDataExtension : IDataExtension
    {
        public async Task InitializeDatabaseAsync(IDatabase database, CancellationToken cancellationToken = default)
        {
            // The Folder entry is typed with SystemIds.DocumentType and carries its display name
            // under the '.name' key that DataExtensions.GetName reads.
            await database.EnsureDocumentAsync(BrowserIds.FolderType,
                () => new Document
                {
                    TypeId = SystemIds.DocumentType,
                    Content =
                    {
                        { ".name", JsonValue.Create("Folder") }
                    }
                }, cancellationToken).ConfigureAwait(false);

            // Contains is typed as a relation type, matching the namespace its id is derived from
            // in BrowserIds.
            await database.EnsureDocumentAsync(BrowserIds.Contains,
                () => new Document
                {
                    TypeId = SystemIds.RelationType,
                    Content =
                    {
                        { ".name", JsonValue.Create("Contains") }
                    }
                }, cancellationToken).ConfigureAwait(false);
        }
    }
}
