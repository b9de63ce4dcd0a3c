/*
 * Settable static default colours for retention event types and day shading;
 * DataRetentionEditorCell builds a brush from the event-type colours here whenever it has no
 * parent editor to supply one.
 */
using VallaNo.Data;
using VallaNo.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static VallaNo.Windows.Controls.Control;
using WinControls = System.Windows.Controls;

namespace VallaNo.Windows.Controls
{
  public static class DataRetentionPalette
  {
    public static Color FullColor { get; set; } = Colors.Orange;
    public static Color IncrementalColor { get; set; } = Colors.Yellow;
    public static Color DifferentialColor { get; set; } = Colors.LawnGreen;
    public static Color SyntheticColor { get; set; } = Colors.DodgerBlue;
    public static Color NormalColor { get; set; } = Colors.White;
    public static Color WeekendColor { get; set; } = Colors.LightGray;
  }
}
