/*
 * Lets the colours of Telerik theme palettes be edited at run time. Each CustomPalette subclass
 * supplies an ordered list of colour names and the theme's palette object, and the base class
 * pairs those names with colour strings to make PaletteColor items. A change to any PaletteColor
 * raises ColorChanged. The palette handles that event by writing the colour, through reflection,
 * to the theme palette's property of the same name, and then reports the change through
 * PaletteColorChangedAction. ApplicationTheme groups such palettes under a Telerik theme name, and
 * ColorsDRARORO holds shared frozen brushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Prism.Commands;
using Prism.Mvvm;
using Telerik.Windows.Controls;

namespace VallaNo.Infrastructure.Media
{
    /// <summary>
    /// One named colour of a palette, e.g. "AccentColor".
    /// </summary>
    public class PaletteColor : BindableBase
    {
        private Color _color;

        public PaletteColor(string name, Color color)
        {
            Name = name;
            _color = color;
        }

        public string Name { get; }

        public Color Color
        {
            get => _color;
            // SetProperty runs the callback only when the new value differs, so assigning the same
            // colour raises neither PropertyChanged nor ColorChanged.
            set => SetProperty(ref _color, value, () => ColorChanged?.Invoke(this));
        }

        public event Action<PaletteColor> ColorChanged;
    }

    /// <summary>
    /// A colour variant of a Telerik theme palette. The colour strings are given in the order of
    /// the names; RefreshPalette writes them to the theme's palette.
    /// </summary>
    public abstract class CustomPalette : IPalette
    {
        private readonly string[] _initial;

        protected CustomPalette(string[] names, string[] colors)
        {
            // The original strings are kept so that ResetAllColorsCommand can parse them again
            // later.
            _initial = colors;
            // Zip stops at the shorter array, so surplus names or colour strings are ignored; for
            // example, 17 names with 16 colours give 16 items. ConvertFromString accepts text such
            // as "#FF1BA1E2" or a named colour, and it throws on text it cannot parse.
            Colors = names.Zip(colors, (n, c) => new PaletteColor(n, (Color)ColorConverter.ConvertFromString(c))).ToList();
            foreach (var color in Colors)
            {
                // Each change is first pushed to the theme, then reported by name and value to
                // whoever set PaletteColorChangedAction.
                color.ColorChanged += c => { Apply(c); PaletteColorChangedAction?.Invoke(c.Name, c.Color); };
            }
            ResetAllColorsCommand = new DelegateCommand(() =>
            {
                // Each original colour is assigned back through the Color setter. Colours that had
                // changed are therefore reapplied to the theme and reported again, while unchanged
                // ones raise nothing.
                foreach (var pair in Colors.Zip(_initial, (p, c) => new { p, c })) pair.p.Color = (Color)ColorConverter.ConvertFromString(pair.c);
            });
            // Writes one line per colour, giving its name and the colour's #AARRGGBB text, e.g.
            // "AccentColor #FF1BA1E2".
            CopyColorsToClipboardCommand = new DelegateCommand(() => Clipboard.SetText(string.Join(Environment.NewLine, Colors.Select(c => $"{c.Name} {c.Color}"))));
        }

        public string Name { get; set; }

        public IEnumerable<PaletteColor> Colors { get; set; }

        /// <summary>The first four colours, for a compact preview.</summary>
        public IEnumerable<PaletteColor> ColorsShort => Colors.Take(4);

        public ICommand ResetAllColorsCommand { get; set; }

        public ICommand CopyColorsToClipboardCommand { get; set; }

        /// <summary>
        /// Invoked after the theme has been updated; while it is null, changes are applied but not
        /// reported.
        /// </summary>
        public Action<string, Color> PaletteColorChangedAction { get; set; }

        /// <summary>The theme's palette object whose colour properties this variant sets.</summary>
        protected abstract object ThemePalette { get; }

        /// <summary>
        /// Writes every colour to the theme palette, whether it changed or not, without raising any
        /// events.
        /// </summary>
        public void RefreshPalette()
        {
            foreach (var color in Colors) Apply(color);
        }

        private void Apply(PaletteColor color)
        {
            // Looks for a public property named exactly like the colour, e.g. "AccentColor". A
            // name the theme palette lacks, a read-only property, or a null ThemePalette is
            // skipped without error.
            var property = ThemePalette?.GetType().GetProperty(color.Name);
            if (property != null && property.CanWrite) property.SetValue(ThemePalette, color.Color, null);
        }
    }

    public class CustomOffice2013Palette : CustomPalette
    {
        /// <summary>
        /// The order matters, because the constructor pairs colour strings with these names by
        /// position.
        /// </summary>
        private static readonly string[] ColorNames =
        {
            "AccentMainColor", "AccentColor", "BasicColor", "MainColor", "StrongColor", "InvertedColor",
            "EffectAccentLowColor", "EffectAccentHighColor", "EffectLowColor", "EffectHighColor", "MediumLightColor",
            "LowLightMainColor", "LowLightColor", "LowDarkColor", "MediumDarkColor", "HighLightColor", "HighDarkColor"
        };

        public CustomOffice2013Palette(string[] colors) : base(ColorNames, colors) { Name = "Office2013"; }

        protected override object ThemePalette => Office2013Palette.Palette;
    }

    public class CustomVisualStudio2013Palette : CustomPalette
    {
        private static readonly string[] ColorNames =
        {
            "AccentColor", "AccentDarkColor", "AccentMainColor", "AlternativeColor", "BasicColor", "ComplementaryColor",
            "DefaultForegroundColor", "HeaderColor", "MainColor", "MarkerColor", "MouseOverColor", "PrimaryColor",
            "SelectedColor", "SemiBasicColor", "StrongColor", "ValidationColor"
        };

        public CustomVisualStudio2013Palette(string[] colors) : base(ColorNames, colors) { Name = "VisualStudio2013"; }

        protected override object ThemePalette => VisualStudio2013Palette.Palette;
    }

    public class CustomOffice2016Palette : CustomPalette
    {
        internal static readonly string[] ColorNames =
        {
            "AccentColor", "AccentFocusedColor", "AccentMouseOverColor", "AccentPressedColor", "AlternativeColor",
            "BasicColor", "ComplementaryColor", "IconColor", "MainColor", "MarkerColor", "MarkerInvertedColor",
            "MouseOverColor", "PressedColor", "PrimaryColor", "SelectedColor", "ValidationColor"
        };

        public CustomOffice2016Palette(string[] colors) : base(ColorNames, colors) { Name = "Office2016"; }

        protected override object ThemePalette => Office2016Palette.Palette;
    }

    public class CustomOffice2016TouchPalette : CustomPalette
    {
        /// <summary>
        /// Reuses the Office2016 name list, so both palettes take their colour strings in the same
        /// order.
        /// </summary>
        public CustomOffice2016TouchPalette(string[] colors) : base(CustomOffice2016Palette.ColorNames, colors) { Name = "Office2016Touch"; }

        protected override object ThemePalette => Office2016TouchPalette.Palette;
    }

    /// <summary>
    /// A theme the application offers: its display name, the Telerik theme name that
    /// TelerikThemes.SetTheme takes, and its colour variants.
    /// </summary>
    public class ApplicationTheme
    {
        public string Name { get; set; }

        public string ThemeName { get; set; }

        public IEnumerable<IPalette> Palettes { get; set; }
    }

    /// <summary>
    /// The brand colours used by the charts.
    /// </summary>
    public static class ColorsDRARORO
    {
        public static SolidColorBrush Brand { get; } = Brush(0x00, 0xA9, 0x82);
        public static SolidColorBrush Orange { get; } = Brush(0xFF, 0x8D, 0x6D);
        public static SolidColorBrush Cyan { get; } = Brush(0x7F, 0xF9, 0xE2);
        public static SolidColorBrush Purple { get; } = Brush(0x61, 0x47, 0x67);
        public static SolidColorBrush GenericGray { get; } = Brush(0xC6, 0xC9, 0xCA);

        /// <summary>
        /// A frozen brush is read-only and can be shared across threads; any attempt to modify it
        /// throws InvalidOperationException.
        /// </summary>
        private static SolidColorBrush Brush(byte r, byte g, byte b)
        {
            var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
            brush.Freeze();
            return brush;
        }
    }
}
