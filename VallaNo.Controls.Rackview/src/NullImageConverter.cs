/*
 * One-way binding converter that turns null into DependencyProperty.UnsetValue, so the target
 * falls back to its FallbackValue or default rather than receiving null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RackViewer
{
    public class NullImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
