using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace VallaNo.Modules.Nimble.Converters
{
    /// <summary>
    /// Converts the enclosure key into the pack uri of the matching array image.
    /// </summary>
    public class NimbleArrayModelToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string key = value?.ToString() ?? string.Empty;
            var image = ImageReferences.GetImagePath(key);

            // UnsetValue lets the binding fall back to its FallbackValue instead of binding null.
            return image ?? DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
