// Stand-in for the Telerik theme palettes, written for this project: the colours a theme reads, set
// from a preset (main, foreground and accent colour) and changeable one by one.
using System.Reflection;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public abstract class ThemePalette
    {
        /// <summary>Gives every colour property its preset value by its role in the name.</summary>
        protected void Fill(Color main, Color foreground, Color accent)
        {
            // Every colour here comes from the three preset ones, chosen by words in its name,
            // where Telerik's presets give each colour its own value; for example, BasicColor from
            // white and black is white * 0.8 + black * 0.2.
            foreach (PropertyInfo p in GetType().GetProperties())
            {
                if (p.PropertyType != typeof(Color)) continue;
                string n = p.Name;
                Color c = n.StartsWith("Accent") ? accent : n == "ValidationColor" ? Colors.Red : n.Contains("Inverted") ? main
                    : n.Contains("Foreground") || n.Contains("Strong") || n.Contains("Marker") || n.Contains("Icon") ? foreground
                    : n.Contains("Basic") || n.Contains("Alternative") || n.Contains("Header") || n.Contains("Complementary") ? main * 0.8f + foreground * 0.2f
                    : n.Contains("MouseOver") || n.Contains("Selected") || n.Contains("Pressed") ? main * 0.6f + accent * 0.4f
                    : main;
                p.SetValue(this, c);
            }
        }

        protected static Color C(uint argb) => Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
    }

    public class Office2013Palette : ThemePalette
    {
        public enum ColorVariation { White, LightGray, DarkGray }
        public static Office2013Palette Palette { get; } = new Office2013Palette();
        private Office2013Palette() => LoadPreset(ColorVariation.White);

        public static void LoadPreset(ColorVariation variation) =>
            Palette.Fill(variation == ColorVariation.White ? Colors.White : variation == ColorVariation.LightGray ? C(0xFFF1F1F1) : C(0xFFE1E1E1), Colors.Black, C(0xFF0072C6));

        public Color AccentColor { get; set; }
        public Color AccentMainColor { get; set; }
        public Color ValidationColor { get; set; }
    }

    public class VisualStudio2013Palette : ThemePalette
    {
        public enum ColorVariation { Light, Dark, Blue }
        public static VisualStudio2013Palette Palette { get; } = new VisualStudio2013Palette();
        private VisualStudio2013Palette() => LoadPreset(ColorVariation.Light);

        public static void LoadPreset(ColorVariation variation) => Palette.Fill(
            variation == ColorVariation.Light ? Colors.White : variation == ColorVariation.Dark ? C(0xFF252526) : C(0xFFCFD6E5),
            variation == ColorVariation.Dark ? Colors.White : Colors.Black, C(0xFF007ACC));

        public Color AccentColor { get; set; }
        public Color AccentDarkColor { get; set; }
        public Color AccentMainColor { get; set; }
        public Color AlternativeColor { get; set; }
        public Color BasicColor { get; set; }
        public Color ComplementaryColor { get; set; }
        public Color DefaultForegroundColor { get; set; }
        public Color HeaderColor { get; set; }
        public Color MainColor { get; set; }
        public Color MarkerColor { get; set; }
        public Color MouseOverColor { get; set; }
        public Color PrimaryColor { get; set; }
        public Color SelectedColor { get; set; }
        public Color SemiBasicColor { get; set; }
        public Color StrongColor { get; set; }
        public Color ValidationColor { get; set; }
    }

    public class Office2016Palette : ThemePalette
    {
        public static Office2016Palette Palette { get; } = new Office2016Palette();
        protected Office2016Palette() => Fill(Colors.White, Colors.Black, C(0xFF2B579A));

        public Color AccentColor { get; set; }
        public Color AccentFocusedColor { get; set; }
        public Color AccentMouseOverColor { get; set; }
        public Color AccentPressedColor { get; set; }
        public Color AlternativeColor { get; set; }
        public Color BasicColor { get; set; }
        public Color ComplementaryColor { get; set; }
        public Color IconColor { get; set; }
        public Color MainColor { get; set; }
        public Color MarkerColor { get; set; }
        public Color MarkerInvertedColor { get; set; }
        public Color MouseOverColor { get; set; }
        public Color PressedColor { get; set; }
        public Color PrimaryColor { get; set; }
        public Color SelectedColor { get; set; }
        public Color ValidationColor { get; set; }
    }

    public class Office2016TouchPalette : Office2016Palette
    {
        public static new Office2016TouchPalette Palette { get; } = new Office2016TouchPalette();
    }

    public class Windows8Palette : ThemePalette
    {
        public static Windows8Palette Palette { get; } = new Windows8Palette();
        private Windows8Palette() => Fill(Colors.White, Colors.Black, C(0xFF25A0DA));
        public Color AccentColor { get; set; }
    }
}
