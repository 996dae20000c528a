namespace BrineNor.Services.Schema
{
    /// <summary>
    /// Provides extensions to standard document fields used by the client application to implement the data browser.
    /// </summary>
    public static class BrowserFields
    {
        #region Constants

        /// <summary>
        /// Represents a field holding the default icon for documents.
        /// </summary>
        public const string DefaultIcon = ".defaultIcon";

        /// <summary>
        /// Represents a field holding the icon used by the data browser for selected documents.
        /// </summary>
        public const string SelectedIcon = ".selectedIcon";

        #endregion
    }
}
