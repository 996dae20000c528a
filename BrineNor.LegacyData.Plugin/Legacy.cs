/*
 * Turns legacy names into URIs by upper-casing the name and passing it with one of three fixed
 * namespace GUIDs to GuidUtility.Create, then handing the resulting GUID to Hv.Guid.
 */
using System;
using BrineNor.Data;

namespace BrineNor.LegacyData.Plugin
{
    public static class Legacy
    {
        #region Public Fields

        /// <summary>
        /// Each kind of name has its own namespace GUID, so the name "Size" sent to Attribute and
        /// to InputMap gives two different GUIDs.
        /// </summary>
        public static readonly Guid AttributeNamespace = new Guid("8B964A8F-F267-4437-9703-D868C46C521B");
        public static readonly Guid EntityTypeNamespace = new Guid("EB32B458-12C9-40FE-A3A5-C11C059459C5");
        public static readonly Guid InputMapNamespace = new Guid("A9CCB237-4FC8-48E8-A68D-AC5DBE63AE17");

        #endregion

        #region Methods

        public static Uri Attribute(String name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            // Upper-casing first makes "width" and "Width" produce identical input, so names
            // differing only in case map to the same URI.
            return Hv.Guid(GuidUtility.Create(AttributeNamespace, name.ToUpperInvariant()));
        }

        public static Uri EntityType(String name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            return Hv.Guid(GuidUtility.Create(EntityTypeNamespace, name.ToUpperInvariant()));
        }

        public static Uri InputMap(String name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            return Hv.Guid(GuidUtility.Create(InputMapNamespace, name.ToUpperInvariant()));
        }

        #endregion
    }
}
