/*
 * Maps a bound value to Visibility. Null, zero, false and empty strings collapse the element, and
 * anything else shows it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace RackViewer
{
    public class VisibilityConverter : IValueConverter
    {
        private static bool IsNumeric(object s)
        {
            // Judged on the string form, so 42 and "007" count, but -3, 1.5 and "" do not.
            return s.ToString().Length > 0 && s.ToString().All(char.IsDigit);
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            // A double 0.0 prints as "0", so it is numeric and collapses, while -5 prints "-5",
            // skips this branch and ends up Visible.
            if (IsNumeric(value))
            {
                double num = 0;
                if (double.TryParse(value.ToString(), out num))
                {
                    return num != 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            else 
            {
                if (value is bool)
                {
                    return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
                }
                if (value is string)
                {
                    // "0" never reaches here because it is numeric; "abc" is Visible and "" is
                    // Collapsed.
                    return string.IsNullOrEmpty(value.ToString()) ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            // Reached by other types, and by digit strings that double.TryParse rejects.
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
