using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace BrineNor.Views;

/// <summary>
/// Walks of the visual tree.
/// </summary>
public static class DependencyObjectExtensions
{
    /// <summary>
    /// Gets the nearest visual ancestor of type <typeparamref name="T"/>, or null when there is none.
    /// </summary>
    public static T? FindParent<T>(this DependencyObject element)
        where T : DependencyObject
    {
        for (var parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
        {
            if (parent is T found)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets every visual descendant of type <typeparamref name="T"/>, depth first.
    /// </summary>
    public static IEnumerable<T> FindChildren<T>(this DependencyObject element)
        where T : DependencyObject
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
        {
            var child = VisualTreeHelper.GetChild(element, i);
            if (child is T found)
            {
                yield return found;
            }

            foreach (var descendant in child.FindChildren<T>())
            {
                yield return descendant;
            }
        }
    }
}
