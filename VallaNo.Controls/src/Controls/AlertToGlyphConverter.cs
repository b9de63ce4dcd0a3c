/*
 * Converts an AlertMode into a single glyph character for display, and returns an empty string
 * where no glyph applies. Each glyph is stored as a hexadecimal code string and turned into a char
 * at conversion time. The conversion is one way only.
 */
using System;
using System.Windows.Data;
namespace VallaNo.Windows.Controls
{
	public class AlertToGlyphConverter : IValueConverter
	{
		private const string unknownGlyph = "F22E";
		private const string OkGlyph = "e119";
		private const string warningGlyph = "e403";
		private const string ErrorGlyph = "e115";
		private const string DelayGlyph = "e107";
		private const string lockedGlyph = "e113";
		private const string infoGlyph = "e401";
		private const string criticalGlyph = "e11D";
		private const string questionGlyph = "e402";
		private const string notificationGlyph = "e400";
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is AlertMode)
			{
				AlertMode am = (AlertMode)value;
				// AlertMode values with no case below keep this fallback glyph.
				string glyph = unknownGlyph;
				switch (am)
				{
					case AlertMode.Success:
						glyph = OkGlyph; break;
					case AlertMode.Warning:
						glyph = warningGlyph; break;
					case AlertMode.Critical:
						glyph = ErrorGlyph; break;
					case AlertMode.Notification:
						glyph = notificationGlyph; break;
					case AlertMode.Info:
						glyph = infoGlyph; break;
					case AlertMode.Text:
						glyph = System.String.Empty; break;
					case AlertMode.Locked:
						glyph = lockedGlyph; break;
				}
				// AlertMode.Text sets an empty code, and this returns empty output instead of
				// trying to parse "".
				if (glyph.Length == 0)
				{
					return System.String.Empty;
				}
				// The code is parsed as a hex number and cast to char, so the result is a
				// one-character value, not a string.
				return (char)int.Parse(glyph, System.Globalization.NumberStyles.HexNumber);
			}
			// Input that is not an AlertMode, including null, yields an empty string.
			return System.String.Empty;
		}
		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
