/*
 * Holds one window's saved bounds, state and splitter string, loaded and saved through the
 * XmlSettingsBase base class as XML under the user's application data folder. IsPersisted reports
 * a previous save by checking the splitter string for null.
 */
using System.IO;
using System.Windows;

namespace BrineNor.Views;

public class WindowStateSettings : RenteTo.Athenaeum.Configuration.XmlSettingsBase
{
    /// <summary>
    /// Base path only; Load changes its extension per window key.
    /// </summary>
    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        @"EVRILIX Logic\BrineNor\WindowStateSettings.xml");

    public bool IsPersisted => this.SplitterDistances != null;

    public string? SplitterDistances
    {
        get; set;
    }

    public double WindowHeight
    {
        get; set;
    }

    public double WindowLeft
    {
        get; set;
    }

    public WindowState WindowState
    {
        get; set;
    }

    public double WindowTop
    {
        get; set;
    }

    public double WindowWidth
    {
        get; set;
    }

    /// <summary>
    /// Each window key has a file of its own beside SettingsPath, for example
    /// WindowStateSettings.Main.xml for the key "Main".
    /// </summary>
    public static WindowStateSettings Load(string? key)
    {
        // With a null key the extension is just ".xml", so the path stays WindowStateSettings.xml.
        return Load<WindowStateSettings>(Path.ChangeExtension(SettingsPath, key + ".xml"));
    }
}
