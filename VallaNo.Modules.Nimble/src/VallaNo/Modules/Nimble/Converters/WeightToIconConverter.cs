/*
 * Picks a pack URI string for a weight icon from a unit system. Metric gets the kg image, any
 * other parsed UnitSystem gets the lb image, and text that does not parse gets the generic weight
 * image.
 */
using VallaNo.IO;
using System;
using System.Windows.Data;

namespace VallaNo.Modules.Nimble.Converters
{
    /// <summary>
    /// Converter to provide the weight icon based on unit system.
    /// </summary>
    public class WeightToIconConverter : IValueConverter
    {
        private const string weight = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Ribbon/ViewTab/weight_32.png";
        private const string weight_kg = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Ribbon/ViewTab/weight_kg_32.png";
        private const string weight_lb = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Ribbon/ViewTab/weight_lb_32.png";

        /// <summary>
        /// The value is read through ToString, so a UnitSystem or its name as a string both parse,
        /// and a null value throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // try convert to unit system
            if (Enum.TryParse<UnitSystem>(value.ToString(), out UnitSystem unitsystem))
            {
                if (unitsystem == UnitSystem.Metric)
                {
                    return weight_kg;
                }

                // Any parsed value other than Metric lands here.
                return weight_lb;
            }

            return weight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
