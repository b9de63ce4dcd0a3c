/*
 * Applies a UI theme by merging Telerik theme dictionaries and the application's own styles into
 * Application.Current.Resources. SetTheme maps a theme name to a Telerik theme assembly plus a
 * palette preset, and LoadResourceDictionaries does the merging, so Application.Current must exist
 * before either is called. Dictionaries are only ever added, never removed, so calling SetTheme
 * again stacks another full set on top of the first.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace VallaNo.Infrastructure
{
    public class TelerikThemes
    {
        #region Class Methods

        /// <summary>
        /// Load Telerik Theme Resources
        /// </summary>
        /// <param name="theme">Name of Theme to load. Valid values: Office2013, VisualStudio2013)</param>
        public static void LoadResourceDictionaries(string theme)
        {            
            // load Telerik theme resources
            foreach (string xamlFile in xamlFiles)
            {
                // The theme name picks the assembly, and each file name supplies its own leading
                // slash. For theme Office2013 and the first file this yields
                // /Telerik.Windows.Themes.Office2013;component/Themes/System.Windows.xaml.
                string resourceDictionaryLocation = String.Format("/Telerik.Windows.Themes.{0};component/Themes" + xamlFile, theme);
                // Dictionaries are added one at a time in array order. Because later merged
                // dictionaries win key lookups, the application styles merged after this loop
                // override Telerik styles that have the same keys.
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(resourceDictionaryLocation, UriKind.RelativeOrAbsolute) });
            }
            // load NS theme resources
            
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("/Styles/VallaNo.xaml", UriKind.RelativeOrAbsolute) });
        }

        /// <summary>
        /// Sets the application theme
        /// </summary>
        /// <param name="theme">Name of theme to load</param>
        public static void SetTheme(string theme)
        {
            // Names are matched case-sensitively. Each known name loads its base Telerik theme and
            // then applies a palette color variation.
            switch (theme)
            {
                case "Office2013":
                    LoadResourceDictionaries("Office2013");
                    Office2013Palette.LoadPreset(Office2013Palette.ColorVariation.White);
                    break;

                // Starts from the light gray Office2013 preset, then replaces individual palette
                // colors with fixed RGB values.
                case "DRARORO":
                    LoadResourceDictionaries("Office2013");
                    Office2013Palette.LoadPreset(Office2013Palette.ColorVariation.LightGray);
                    Office2013Palette.Palette.AccentColor = System.Windows.Media.Color.FromRgb(66, 85, 99);
                    Office2013Palette.Palette.AccentMainColor = System.Windows.Media.Color.FromRgb(0, 179, 136);
                    Office2013Palette.Palette.ValidationColor = System.Windows.Media.Color.FromRgb(0, 179, 136);
                    Office2013Palette.Palette.ValidationColor = System.Windows.Media.Color.FromRgb(97, 71, 103);
                    break;

                case "Office2013_LightGray":
                    LoadResourceDictionaries("Office2013");
                    Office2013Palette.LoadPreset(Office2013Palette.ColorVariation.LightGray);
                    break;

                case "Office2013_DarkGray":
                    LoadResourceDictionaries("Office2013");
                    Office2013Palette.LoadPreset(Office2013Palette.ColorVariation.DarkGray);
                    break;

                case "VisualStudio2013_Light":
                    LoadResourceDictionaries("VisualStudio2013");
                    VisualStudio2013Palette.LoadPreset(VisualStudio2013Palette.ColorVariation.Light);
                    break;

                case "VisualStudio2013_Dark":
                    LoadResourceDictionaries("VisualStudio2013");
                    VisualStudio2013Palette.LoadPreset(VisualStudio2013Palette.ColorVariation.Dark);
                    break;

                case "VisualStudio2013_Blue":
                    LoadResourceDictionaries("VisualStudio2013");
                    VisualStudio2013Palette.LoadPreset(VisualStudio2013Palette.ColorVariation.Blue);
                    break;

                // Any other name is used directly as the Telerik theme assembly suffix, and no
                // palette preset is applied.
                default:
                    LoadResourceDictionaries(theme);
                    break;
            }
        }

        private static void draroro()
        {
            Windows8Palette.Palette.AccentColor = Colors.Orange;
        }

        #endregion Class Methods

        #region Class Variables

        /// <summary>
        /// Each entry begins with a slash because the format string ends at Themes without one.
        /// </summary>
        private static string[] xamlFiles = {
                                                "/System.Windows.xaml",
                                                "/Telerik.Windows.Controls.xaml",
                                                "/Telerik.Windows.Controls.Input.xaml",
                                                "/Telerik.Windows.Controls.Navigation.xaml",
                                                "/Telerik.Windows.Controls.RibbonView.xaml"
                                            };

        #endregion Class Variables
    }
}
