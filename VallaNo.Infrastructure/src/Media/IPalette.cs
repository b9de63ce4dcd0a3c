/*
 * Describes a named palette: full and short PaletteColor sequences, commands to reset and copy
 * colors, a refresh method, and a callback that takes a string and a Color.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace VallaNo.Infrastructure.Media
{
    public interface IPalette
    {
        string Name { get; set; }
        IEnumerable<PaletteColor> Colors { get; set; }
        /// <summary>
        /// ColorsShort has no setter, unlike Colors.
        /// </summary>
        IEnumerable<PaletteColor> ColorsShort { get; }
        ICommand ResetAllColorsCommand { get; set; }
        ICommand CopyColorsToClipboardCommand { get; set; }
        Action<string, Color> PaletteColorChangedAction { get; set; }
        void RefreshPalette();
    }
}
