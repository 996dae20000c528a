/*
 * The attached Key on a Window makes it save and restore its bounds, state and GridSplitter column
 * widths through WindowStateSettings, one file per key. The first time a key is set, Initialized,
 * Loaded and Closed are hooked; in design mode nothing is hooked. Initialized applies the saved
 * bounds and clamps them to the virtual screen, Loaded applies the splitter widths, and Closed
 * reads the current values back and saves them unless the window is minimized. Both restore steps
 * run only when IsPersisted, and a save always sets the splitter string to a non-null value, empty
 * when no splitter qualifies.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace BrineNor.Views;

public static class WindowStatePersistence
{
    public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached(
        "Key",
        typeof(string),
        typeof(WindowStatePersistence),
        new PropertyMetadata(OnKeyPropertyChanged));

    public static string? GetKey(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);
        return (string?)window.GetValue(KeyProperty);
    }

    public static void SetKey(Window window, string? value)
    {
        ArgumentNullException.ThrowIfNull(window);
        window.SetValue(KeyProperty, value);
    }

    private static void GetSplitterDistances(WindowStateSettings settings, Window window)
    {
        var distances = new StringBuilder();

        // Only a splitter in a grid of more than two columns, and not in its first or last column,
        // yields an entry. The entry holds the widths of the columns on each side as
        // "left,right;", for example "200,*;".
        foreach (var splitter in window.FindChildren<GridSplitter>())
        {
            var grid = splitter.FindParent<Grid>();
            if (grid != null && grid.ColumnDefinitions.Count > 2)
            {
                var index = Grid.GetColumn(splitter);
                if (index > 0 && index < grid.ColumnDefinitions.Count - 1)
                {
                    distances.Append(grid.ColumnDefinitions[index - 1].Width);
                    distances.Append(',');

                    distances.Append(grid.ColumnDefinitions[index + 1].Width);
                    distances.Append(';');
                }
            }
        }

        // The trailing ';' means a later Split gives one extra empty entry, for example "200,*;"
        // splits into "200,*" and "".
        settings.SplitterDistances = distances.ToString();
    }

    private static void GetWindowState(WindowStateSettings settings, Window window)
    {
        settings.WindowTop = window.Top;
        settings.WindowLeft = window.Left;

        settings.WindowWidth = window.Width;
        settings.WindowHeight = window.Height;

        settings.WindowState = window.WindowState;
    }

    private static void OnKeyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Window window || DesignerProperties.GetIsInDesignMode(window))
        {
            return;
        }

        // Handlers are added only when going from no key, so changing the key adds no second set;
        // each handler reads the current key when it runs.
        if (e.OldValue == null)
        {
            window.Initialized += WindowInitialized;
            window.Loaded += WindowLoaded;
            window.Closed += WindowClosed;
        }
    }

    /// <summary>
    /// Applies the saved pairs in splitter order, one entry per splitter that
    /// GetSplitterDistances records, and stops when the entries run out.
    /// </summary>
    private static void SetSplitterDistances(Window window, WindowStateSettings settings)
    {
        // Null or blank means no splitter entries to apply.
        if (string.IsNullOrWhiteSpace(settings.SplitterDistances))
        {
            return;
        }

        var converter = new GridLengthConverter();
        var distances = settings.SplitterDistances.Split(';');

        var index = 0;
        // Splitters are walked and filtered as GetSplitterDistances does, so the nth qualifying
        // splitter reads the nth entry.
        foreach (var splitter in window.FindChildren<GridSplitter>())
        {
            var grid = splitter.FindParent<Grid>();
            var column = Grid.GetColumn(splitter);
            // Only the splitters that GetSplitterDistances records have an entry.
            if (grid != null && grid.ColumnDefinitions.Count > 2 && column > 0 && column < grid.ColumnDefinitions.Count - 1)
            {
                // Index stays in range because the return below stops as soon as it reaches the
                // number of entries.
                var widths = distances[index].Split(',');

                if (column > 0 && column - 1 < grid.ColumnDefinitions.Count && widths.Length != 0)
                {
                    // GridLengthConverter parses the saved text, so "200" becomes 200 pixels and
                    // "*" one star.
                    var left = converter.ConvertFromString(widths[0]);
                    if (left != null)
                    {
                        grid.ColumnDefinitions[column - 1].Width = (GridLength)left;
                    }
                }

                if (column + 1 < grid.ColumnDefinitions.Count && widths.Length > 1)
                {
                    var right = converter.ConvertFromString(widths[1]);
                    if (right != null)
                    {
                        grid.ColumnDefinitions[column + 1].Width = (GridLength)right;
                    }
                }

                // Stops once every entry is used, even if more qualifying splitters follow.
                if (++index >= distances.Length)
                {
                    return;
                }
            }
        }

        // Joining with the same separator gives back the string that was split, so the value is
        // the one read.
        settings.SplitterDistances =
              string.Join(';', distances);
    }

    private static void SetWindowState(Window window, WindowStateSettings settings)
    {
        // Saved values are applied first, then corrected against the virtual screen below.
        window.Top = settings.WindowTop;
        window.Left = settings.WindowLeft;

        window.Width = settings.WindowWidth;
        window.Height = settings.WindowHeight;

        window.WindowState = settings.WindowState;

        // Size is capped first, then top and left are raised to zero, then a window with more than
        // half its size past the bottom or right edge is pulled back. With a 1920 wide virtual
        // screen and width 800, left 1600 gives 2000 past the edge, so left becomes 1120; left
        // 1500 gives 1900 and stays.
        if (window.Width > SystemParameters.VirtualScreenWidth)
        {
            window.Width = SystemParameters.VirtualScreenWidth;
        }

        if (window.Height > SystemParameters.VirtualScreenHeight)
        {
            window.Height = SystemParameters.VirtualScreenHeight;
        }

        if (window.Top < 0)
        {
            window.Top = 0;
        }

        if (window.Left < 0)
        {
            window.Left = 0;
        }

        if (window.Top + (window.Height / 2) > SystemParameters.VirtualScreenHeight)
        {
            window.Top = SystemParameters.VirtualScreenHeight - window.Height;
        }

        if (window.Left + (window.Width / 2) > SystemParameters.VirtualScreenWidth)
        {
            window.Left = SystemParameters.VirtualScreenWidth - window.Width;
        }
    }

    [SuppressMessage(
        "Microsoft.Reliability",
        "CA2000:DisposeObjectsBeforeLosingScope",
        Justification = "The Dispose method does not need to be called.")]
    private static void WindowClosed(object? sender, EventArgs e)
    {
        var window = (Window)sender!;
        // A minimized window saves nothing, so bounds captured in that state are not stored.
        if (window.WindowState != WindowState.Minimized)
        {
            // Loads the existing file, overwrites the window values and writes it back.
            var settings = WindowStateSettings.Load(GetKey(window));
            GetWindowState(settings, window);
            GetSplitterDistances(settings, window);
            settings.Save();
        }
    }

    [SuppressMessage(
        "Microsoft.Reliability",
        "CA2000:DisposeObjectsBeforeLosingScope",
        Justification = "The Dispose method does not need to be called.")]
    private static void WindowInitialized(object? sender, EventArgs e)
    {
        var window = (Window)sender!;
        var settings = WindowStateSettings.Load(GetKey(window));
        // With nothing saved the window keeps its own starting bounds.
        if (!settings.IsPersisted)
        {
            return;
        }

        SetWindowState(window, settings);
    }

    [SuppressMessage(
        "Microsoft.Reliability",
        "CA2000:DisposeObjectsBeforeLosingScope",
        Justification = "The Dispose method does not need to be called.")]
    private static void WindowLoaded(object? sender, RoutedEventArgs e)
    {
        var window = (Window)sender!;
        var settings = WindowStateSettings.Load(GetKey(window));
        if (!settings.IsPersisted)
        {
            return;
        }

        // Splitter widths are applied on Loaded, after the bounds set on Initialized; the settings
        // are loaded again from the file.
        SetSplitterDistances(window, settings);
    }
}
