/*
 * Keeps one static array of eleven solid brushes as the default palette. The Default property
 * gives every caller that same array instance, and its setter swaps the array for all later
 * readers.
 */
using System.Windows.Media;

namespace VallaNo
{
    public class ColorPalettes
    {
        private static SolidColorBrush[] _colorPalette = new SolidColorBrush[]
        {
            new SolidColorBrush(Color.FromRgb(51, 153, 255)),
            new SolidColorBrush(Color.FromRgb(51,153,51)),
            new SolidColorBrush(Color.FromRgb(140,191,38)),
            new SolidColorBrush(Color.FromRgb(240,150,9)),
            new SolidColorBrush(Color.FromRgb(255, 87, 34)),
            new SolidColorBrush(Color.FromRgb(255, 69, 0)),
            new SolidColorBrush(Color.FromRgb(255, 0, 151)),
            new SolidColorBrush(Color.FromRgb(162, 0, 255)),
            new SolidColorBrush(Color.FromRgb(0, 188, 212)),
            new SolidColorBrush(Color.FromRgb(255, 235, 59)),
            new SolidColorBrush(Color.FromRgb(0, 150, 136)),
        };

        public static SolidColorBrush[] Default
        {
            // The getter returns the shared array itself, not a copy, so changing an element here
            // changes the palette for every user.
            get { return _colorPalette; }
            // Assigning a new array replaces only the reference: callers that already hold the old
            // array keep it.
            set { _colorPalette = value; }
        }
    }
}
