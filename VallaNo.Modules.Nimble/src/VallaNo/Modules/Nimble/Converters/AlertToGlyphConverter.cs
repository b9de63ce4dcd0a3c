/*
 * Maps an AlertMode value to a single glyph character for display by picking a hex code string for
 * the alert and parsing it into a char. Text alerts and any input that is not an AlertMode,
 * including null, produce an empty string. ConvertBack returns null, so nothing flows back to the
 * source.
 */
using VallaNo.Modules.Nimble.Models;
using VallaNo.Modules.Nimble.Properties;
using Prism.Events;
using System;
using System.Globalization;
using System.Windows.Data;

namespace VallaNo.Modules.Nimble.Converters
{
    public class AlertToGlyphConverter : IValueConverter
    {
        private const string unknownGlyph = @"F22E";
        private const string OkGlyph = @"e119";
        private const string warningGlyph = @"e403";
        private const string ErrorGlyph = @"e115";
        private const string DelayGlyph = @"e107";
        private const string lockedGlyph = @"e113";
        private const string infoGlyph = @"e401";
        private const string criticalGlyph = @"e11D";
        private const string questionGlyph = @"e402";
        private const string notificationGlyph = @"e400";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AlertMode)
            {
                AlertMode alert = (AlertMode)value;
                // Starting from the fallback code means an alert with no matching case, such as an
                // integer cast to AlertMode outside the named members, still gets a glyph.
                string glyph = unknownGlyph;

                switch (alert)
                {
                    case AlertMode.Success:
                        glyph = OkGlyph;
                        break;
                    case AlertMode.Warning:
                        glyph = warningGlyph;
                        break;
                    case AlertMode.Critical:
                        glyph = ErrorGlyph;
                        break;
                    case AlertMode.Notification:
                        glyph = notificationGlyph;
                        break;
                    case AlertMode.Info:
                        glyph = infoGlyph;
                        break;
                    case AlertMode.Text:
                        // Returns before the parse below, so Text alerts show no glyph at all.
                        return string.Empty;
                    case AlertMode.Locked:
                        glyph = lockedGlyph;
                        break;
                }
                // Parses the hex text as a number and casts it to char, so the result is one
                // character whose code is that value.
                return (char)int.Parse(glyph, System.Globalization.NumberStyles.HexNumber);
            }
            return string.Empty;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
