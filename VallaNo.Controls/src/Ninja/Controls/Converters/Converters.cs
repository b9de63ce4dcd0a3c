/*
 * Two one-way WPF binding converters. One turns a processed value and a ProgressBar's range into a
 * sweep angle in degrees, and the other halves a double. Both throw NotSupportedException when
 * asked to convert back.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;

namespace Ninja.Controls.Converters
{
    public class ProgressToAngleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The binding must supply a boxed double first and the ProgressBar second; the order
            // of the values array matters.
            var processed = (double)values[0];
            var progressBar = values[1] as ProgressBar;

            var span = progressBar.Maximum - progressBar.Minimum;

            // A zero or negative span yields angle 0 instead of dividing. Processed is divided by
            // the span without subtracting Minimum. For example, with Minimum 0, Maximum 200 and
            // processed 50, the ratio is 0.25 and the angle is about 89.99975. A ratio of 1.0
            // gives 359.999, just under a whole turn.
            var pValue = span > 0 ? processed / span : 0;

            //percentage to angle
            return 359.999d * pValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ViewBoxMaxWidthOrHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double. For example, 120 becomes 60.
            return (double)value / 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
