/*
 * Builds lists of custom palettes for four Telerik theme families, wrapping each palette in the
 * matching Custom...Palette type. Some entries are snapshots of a Telerik built-in palette's
 * current colors turned into strings. The others are fixed #AARRGGBB strings. The methods share no
 * state and can be called in any order, and each call allocates a new list of new palette objects.
 * Within a family only position counts: the constructor receives each color as a place in a string
 * array, not by name.
 */
using Telerik.Windows.Controls;
using VallaNo.Infrastructure.Media;
using System.Collections.Generic;

namespace VallaNo.Infrastructure.Media
{
    /// <summary>
    /// Nothing is cached, so two calls to the same method give two separate lists with equal
    /// strings but distinct palette objects.
    /// </summary>
    public static class PaletteManager
    {
        /// <summary>
        /// Returns three palettes, each built from 17 hard-coded strings. No built-in list fixes
        /// what each slot means here, so a slot is defined only by its index. All three arrays
        /// share indices 1 to 7; the other differences are noted on each array.
        /// </summary>
        public static IEnumerable<IPalette> GetOffice2013Palettes()
        {
            // A List keeps insertion order, so a caller that picks a palette by index gets the
            // first array below at index 0, the second at 1 and the third at 2.
            List<IPalette> customOffice2013Palettes = new List<IPalette>();

            // Index 0 of the result. Indices 6 and 7 repeat the RGB part of indices 0 and 1 with
            // alpha bytes 0x33 and 0x80. Indices 8 and 9 do the same for the #FFFFFFFF and
            // #FF000000 at indices 3 and 5, both at alpha 0x33.
            customOffice2013Palettes.Add(new CustomOffice2013Palette(new string[]
                {
                    "#FF0072C6",
                    "#FF0072C6",
                    "#FFFDFDFD",
                    "#FFFFFFFF",
                    "#FF767676",
                    "#FF000000",
                    "#330072C6",
                    "#800072C6",
                    "#33FFFFFF",
                    "#33000000",
                    "#FFE1E1E1",
                    "#FFF1F1F1",
                    "#FFFFFFFF",
                    "#FFFFFFFF",
                    "#FFC6C6C6",
                    "#FFD4D4D4",
                    "#FFABABAB"
                }));

            // Index 1 of the result. It matches the first array except at indices 12 and 13, which
            // hold #FFF1F1F1 and #FFFAFAFA instead of two #FFFFFFFF entries. A change to any other
            // slot must be made in both arrays to keep them in step.
            customOffice2013Palettes.Add(new CustomOffice2013Palette(new string[]
                      {
                    "#FF0072C6",
                    "#FF0072C6",
                    "#FFFDFDFD",
                    "#FFFFFFFF",
                    "#FF767676",
                    "#FF000000",
                    "#330072C6",
                    "#800072C6",
                    "#33FFFFFF",
                    "#33000000",
                    "#FFE1E1E1",
                    "#FFF1F1F1",
                    "#FFF1F1F1",
                    "#FFFAFAFA",
                    "#FFC6C6C6",
                    "#FFD4D4D4",
                    "#FFABABAB"
                      }));

            // Index 2 of the result. It keeps indices 1 to 7 of the first array but puts #FF444444
            // at index 0 and uses a fully opaque #FF0072C6 and a half-alpha #800072C6 at indices 8
            // and 9. Indices 10 to 15 hold a different set of greys, and indices 15 and 16 are
            // both #FFABABAB.
            customOffice2013Palettes.Add(new CustomOffice2013Palette(new string[]
                      {
                    "#FF444444",
                    "#FF0072C6",
                    "#FFFDFDFD",
                    "#FFFFFFFF",
                    "#FF767676",
                    "#FF000000",
                    "#330072C6",
                    "#800072C6",
                    "#FF0072C6",
                    "#800072C6",
                    "#FFF1F1F1",
                    "#FFE5E5E5",
                    "#FFF3F3F3",
                    "#FFC6C6C6",
                    "#FFE1E1E1",
                    "#FFABABAB",
                    "#FFABABAB"
                      }));

            // The declared type is IEnumerable, but the object is a List created in this call, so
            // any change a caller makes through a cast stays in that caller's copy.
            return customOffice2013Palettes;
        }

        /// <summary>
        /// Returns a single palette that mirrors Telerik's built-in VisualStudio2013 palette. Its
        /// 16 colors are read and turned into strings when the method runs, so the entry reflects
        /// what the built-in palette holds at that moment. Later changes to the built-in palette do
        /// not reach a palette already returned.
        /// </summary>
        public static IEnumerable<IPalette> GetVisualStudio2013Palettes()
        {
            // The list gets only one element; this family has no hard-coded variants.
            List<IPalette> customVisualStudio2013Palettes = new List<IPalette>();

            // The order of these 16 reads is the order the constructor receives them. Adding,
            // removing or reordering a line shifts every later slot: dropping MarkerColor at index
            // 9, for example, would move the MouseOverColor value into index 9.
            customVisualStudio2013Palettes.Add(new CustomVisualStudio2013Palette(new string[]
            {
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.AccentColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.AccentDarkColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.AccentMainColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.AlternativeColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.BasicColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.ComplementaryColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.DefaultForegroundColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.HeaderColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.MainColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.MarkerColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.MouseOverColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.PrimaryColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.SelectedColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.SemiBasicColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.StrongColor.ToString(),
                Telerik.Windows.Controls.VisualStudio2013Palette.Palette.ValidationColor.ToString()
            }));

            // Always a list of one.
            return customVisualStudio2013Palettes;
        }

        /// <summary>
        /// Returns ten palettes. Index 0 is a snapshot of Telerik's built-in Office2016 palette and
        /// indices 1 to 9 are hard-coded. Every array holds 16 strings, so each hard-coded string
        /// takes the slot that the built-in color read at the same position fills in the first
        /// entry.
        /// </summary>
        public static IEnumerable<IPalette> GetOffice2016Palettes()
        {
            // GetOffice2016TouchPalettes below adds the same nine hard-coded arrays in the same
            // order, so index n in this list corresponds to index n in that one.
            List<IPalette> customOffice2016Palettes = new List<IPalette>();

            // Index 0 of the result, and the read order here fixes what each slot means for all
            // ten arrays. Slot 0 is AccentColor, 1 AccentFocusedColor, 2 AccentMouseOverColor and
            // 3 AccentPressedColor, then AlternativeColor through ValidationColor fill slots 4 to
            // 15 in the order listed.
            customOffice2016Palettes.Add(new CustomOffice2016Palette(new string[]
                {
                Telerik.Windows.Controls.Office2016Palette.Palette.AccentColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.AccentFocusedColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.AccentMouseOverColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.AccentPressedColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.AlternativeColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.BasicColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.ComplementaryColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.IconColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.MainColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.MarkerColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.MarkerInvertedColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.MouseOverColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.PressedColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.PrimaryColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.SelectedColor.ToString(),
                Telerik.Windows.Controls.Office2016Palette.Palette.ValidationColor.ToString()
                }));

            // Index 1. Across the nine hard-coded arrays only slots 0 to 3, the accent slots,
            // vary; slots 4 to 15 hold the same twelve strings in each. Slot 15, for example, read
            // as ValidationColor in the built-in entry, is #FFE81123 in every one.
            customOffice2016Palettes.Add(new CustomOffice2016Palette(new string[]
                {
                    "#FFB7472A",
                    "#FFFF9999",
                    "#FFC75659",
                    "#FF832C2E",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                }));

            // Index 2. It shares slot 0 (#FFB7472A) with index 1 and differs from it only in slots
            // 1 to 3, the places of AccentFocusedColor, AccentMouseOverColor and
            // AccentPressedColor.
            customOffice2016Palettes.Add(new CustomOffice2016Palette(new string[]
                      {
                    "#FFB7472A",
                    "#FFFFA74F",
                    "#FFDC5939",
                    "#FF923922",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // Index 3, with a new set of accent strings in slots 0 to 3 and slots 4 to 15
            // unchanged. Changing a shared slot means editing all nine hard-coded arrays here and
            // the nine matching ones in the touch list.
            customOffice2016Palettes.Add(new CustomOffice2016Palette(new string[]
                      {
                    "#FF8764B8",
                    "#FF8E8CD8",
                    "#FFAA91CC",
                    "#FF764FAA",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // Index 4. Only slots 0 to 3 differ from the other arrays; #FF1B5D39 in slot 3 takes
            // the place AccentPressedColor fills in the built-in entry.
            customOffice2016Palettes.Add(new CustomOffice2016Palette(new string[]
                      {
                    "#FF227447",
                    "#FF67BA8C",
                    "#FF439467",
                    "#FF1B5D39",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // Index 5, following the same pattern: the accent slots 0 to 3 are replaced and the
            // neutral slots 4 to 15 are copied.
            customOffice2016Palettes.Add(new CustomOffice2016Palette(new string[]
                      {
                    "#FF80397B",
                    "#FFDB9CDC",
                    "#FFA3569E",
                    "#FF662E62",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // Index 6. Like every array here it must keep exactly 16 entries, because a missing or
            // extra string would move every later color out of line with the built-in order.
            customOffice2016Palettes.Add(new CustomOffice2016Palette(new string[]
                      {
                    "#FF077568",
                    "#FF99CCC6",
                    "#FF3E948A",
                    "#FF065E53",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // Index 7, with only the accent slots 0 to 3 changed; it is matched by the array at
            // index 7 of the touch list.
            customOffice2016Palettes.Add(new CustomOffice2016Palette(new string[]
                      {
                    "#FF0173C7",
                    "#FF0078D7",
                    "#FF2A8AD4",
                    "#FF015C9F",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // Index 8, with the accent slots 0 to 3 replaced as in the others.
            customOffice2016Palettes.Add(new CustomOffice2016Palette(new string[]
                      {
                    "#FFE8A800",
                    "#FFC7AA5D",
                    "#FFFFB900",
                    "#FFB78500",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // Index 9, the last entry, with the accent slots 0 to 3 replaced and the neutral slots
            // 4 to 15 as in every other hard-coded array.
            customOffice2016Palettes.Add(new CustomOffice2016Palette(new string[]
                      {
                    "#FFC30052",
                    "#FFFF1573",
                    "#FFEA005E",
                    "#FF9D0043",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // The result has ten palettes: the built-in snapshot first, then the nine hard-coded
            // ones in the order added.
            return customOffice2016Palettes;
        }

        /// <summary>
        /// Returns ten palettes laid out exactly like GetOffice2016Palettes: the same nine
        /// hard-coded arrays in the same order, this time wrapped in CustomOffice2016TouchPalette.
        /// They follow a snapshot of Telerik's built-in Office2016Touch palette rather than the
        /// Office2016 one.
        /// </summary>
        public static IEnumerable<IPalette> GetOffice2016TouchPalettes()
        {
            // A separate list of separate objects. The touch palettes share no instances with the
            // Office2016 list, only equal string values.
            List<IPalette> customOffice2016TouchPalettes = new List<IPalette>();

            // Index 0. The 16 reads follow the same property order as the Office2016 snapshot, so
            // slot n names the same color property in both families and the shared hard-coded
            // arrays line up with either one.
            customOffice2016TouchPalettes.Add(new CustomOffice2016TouchPalette(new string[]
            {
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.AccentColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.AccentFocusedColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.AccentMouseOverColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.AccentPressedColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.AlternativeColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.BasicColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.ComplementaryColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.IconColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.MainColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.MarkerColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.MarkerInvertedColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.MouseOverColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.PressedColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.PrimaryColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.SelectedColor.ToString(),
                Telerik.Windows.Controls.Office2016TouchPalette.Palette.ValidationColor.ToString()
            }));

            // Index 1, holding the same strings as index 1 of GetOffice2016Palettes. Changing one
            // without the other makes the two families differ at that index.
            customOffice2016TouchPalettes.Add(new CustomOffice2016TouchPalette(new string[]
                {
                    "#FFB7472A",
                    "#FFFF9999",
                    "#FFC75659",
                    "#FF832C2E",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                }));

            // Index 2, a copy of the Office2016 array at index 2; it differs from index 1 only in
            // slots 1 to 3.
            customOffice2016TouchPalettes.Add(new CustomOffice2016TouchPalette(new string[]
                      {
                    "#FFB7472A",
                    "#FFFFA74F",
                    "#FFDC5939",
                    "#FF923922",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // Index 3, a copy of the Office2016 array at index 3, with only the accent slots 0 to
            // 3 different from its neighbours.
            customOffice2016TouchPalettes.Add(new CustomOffice2016TouchPalette(new string[]
                      {
                    "#FF8764B8",
                    "#FF8E8CD8",
                    "#FFAA91CC",
                    "#FF764FAA",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // Index 4, a copy of the Office2016 array at index 4.
            customOffice2016TouchPalettes.Add(new CustomOffice2016TouchPalette(new string[]
                      {
                    "#FF227447",
                    "#FF67BA8C",
                    "#FF439467",
                    "#FF1B5D39",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // Index 5, a copy of the Office2016 array at index 5.
            customOffice2016TouchPalettes.Add(new CustomOffice2016TouchPalette(new string[]
                      {
                    "#FF80397B",
                    "#FFDB9CDC",
                    "#FFA3569E",
                    "#FF662E62",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // Index 6, a copy of the Office2016 array at index 6; it too must stay at 16 entries
            // to keep slot positions aligned.
            customOffice2016TouchPalettes.Add(new CustomOffice2016TouchPalette(new string[]
                      {
                    "#FF077568",
                    "#FF99CCC6",
                    "#FF3E948A",
                    "#FF065E53",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // Index 7, a copy of the Office2016 array at index 7.
            customOffice2016TouchPalettes.Add(new CustomOffice2016TouchPalette(new string[]
                      {
                    "#FF0173C7",
                    "#FF0078D7",
                    "#FF2A8AD4",
                    "#FF015C9F",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // Index 8, a copy of the Office2016 array at index 8.
            customOffice2016TouchPalettes.Add(new CustomOffice2016TouchPalette(new string[]
                      {
                    "#FFE8A800",
                    "#FFC7AA5D",
                    "#FFFFB900",
                    "#FFB78500",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // Index 9, the last entry, a copy of the Office2016 array at index 9.
            customOffice2016TouchPalettes.Add(new CustomOffice2016TouchPalette(new string[]
                      {
                    "#FFC30052",
                    "#FFFF1573",
                    "#FFEA005E",
                    "#FF9D0043",
                    "#FFF1F1F1",
                    "#FFABABAB",
                    "#FFE1E1E1",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FF444444",
                    "#FFFFFFFF",
                    "#FFC5C5C5",
                    "#FFAEAEAE",
                    "#FFE6E6E6",
                    "#FFEBEBEB",
                    "#FFE81123"
                      }));

            // A new list each call. It holds ten palettes, the same count as
            // GetOffice2016Palettes, so an index chosen in one list is valid in the other and
            // names an array with the same strings.
            return customOffice2016TouchPalettes;
        }
    }
}
