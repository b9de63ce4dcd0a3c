/*
 * Picks the optical or the ethernet URI by text search in the port description, using two Uri
 * properties the user of the converter sets. A null value returns an unset value, so the binding
 * falls back to its own fallback.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace VallaNo.Modules.Nimble.Converters
{
    /// <summary>
    /// Converts the port type string into the uri of the optical or the ethernet image.
    /// </summary>
    public class NetworkPortImageConverter : IValueConverter
    {
        public Uri Ethernet { get; set; }

        public Uri Optical { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                var model = value.ToString();
                // Contains is case-sensitive and matches anywhere in the text. For example, "16Gb
                // FC" and "10GbE SFP+" give Optical, while "fc" or "optical" in lowercase give
                // Ethernet.
                return model.Contains("FC") || model.Contains("Optical") || model.Contains("SFP")
                    ? Optical
                     : Ethernet;
            }

            // UnsetValue tells WPF the conversion produced nothing, so the binding uses its
            // FallbackValue or the property's default.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
