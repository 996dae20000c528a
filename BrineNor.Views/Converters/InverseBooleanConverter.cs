/*
 * Flips a bool in both directions. Any non-bool value yields DependencyProperty.UnsetValue, so the
 * binding uses its fallback value rather than a converted one.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BrineNor.Views.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolean)
                return !boolean;
            
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolean)
                return !boolean;
            
            return DependencyProperty.UnsetValue;
        }
    }
}
