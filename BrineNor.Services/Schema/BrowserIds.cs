using System;
using BrineNor.Data.Abstractions.Schema;

namespace BrineNor.Services.Schema
{
    /// <summary>
    /// Provides access to predefined unique identifiers associated with this assembly.
    /// </summary>
    public static class BrowserIds
    {
        /// <summary>
        /// These ids are computed from a namespace id and a fixed name. Editing either string
        /// yields an id that existing databases do not hold.
        /// </summary>
        public static readonly Guid Contains = GuidUtility.NamespaceGuid(SystemIds.RelationType, "BrineNor.Browser.Contains");

        public static readonly Guid FolderType = GuidUtility.NamespaceGuid(SystemIds.DocumentType, "BrineNor.Browser.Folder");
    }
}
