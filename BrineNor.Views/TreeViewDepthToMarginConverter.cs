/*
 * Indents tree items by Length per level, counting TreeViewItem ancestors up the visual tree until
 * the TreeView is reached; any other value gets zero margin.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace BrineNor.Views;

public class TreeViewDepthToMarginConverter : IValueConverter
{
	public double Length { get; set; }

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value is not TreeViewItem item) return new Thickness(0);

		var depth = GetDepth(item);
		return new Thickness(Length * depth, 0, 0, 0);
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotImplementedException();
	}

	private static int GetDepth(DependencyObject item)
	{
		DependencyObject current = item;
		var depth = 0;

		while (current != null)
		{
			current = VisualTreeHelper.GetParent(current);
			// The item itself is skipped, so top-level items get depth 0; with Length 19 a
			// grandchild is indented 38.
			if (current is TreeViewItem) depth++;

			if (current is TreeView) break;
		}

		return depth;
	}
}
