using System;
using System.Collections.ObjectModel;
using System.IO;

namespace BrineNor.Services
{
    /// <summary>
    /// Application user interface settings.
    /// </summary>
    /// <remarks>
    /// <para>The application settings are stored in the user's roaming profile.</para>
    /// </remarks>
    public class ApplicationSettings : RenteTo.Athenaeum.Configuration.XmlSettingsBase
    {
        // NOTE: The application company and product are inserted into the directory path format.
        private static readonly string SettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"EVRILIX Logic\BrineNor\MainWindowSettings.xml");

        public static ApplicationSettings Load()
        {
            return Load<ApplicationSettings>(SettingsPath);
        }

        /// <summary>
        /// Recent document history.
        /// </summary>
        public Collection<string> Recent { get; } = [];
    }
}
