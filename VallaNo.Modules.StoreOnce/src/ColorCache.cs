/*
 * Hands out colors by index. Indices 0 to 18 map to a fixed list of 19 named colors. Larger
 * indices are filled with random opaque colors, which are then kept for the rest of the process so
 * an index keeps its color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    public class ColorCache
    {
        static List<Color> _Items = null;

        static ColorCache()
        {
            _Items = new List<Color>();
            if (_Items == null)
            {
                _Items = new List<Color>();
            }

            _Items.Add(Colors.Red);
            _Items.Add(Colors.Orange);
            _Items.Add(Colors.Goldenrod);

            _Items.Add(Colors.Yellow);
            _Items.Add(Colors.LawnGreen);
            _Items.Add(Colors.Green);
            _Items.Add(Colors.ForestGreen);

            _Items.Add(Colors.Cyan);
            _Items.Add(Colors.DodgerBlue);
            _Items.Add(Colors.Blue);
            _Items.Add(Colors.Navy);

            _Items.Add(Colors.Purple);
            _Items.Add(Colors.Pink);
            _Items.Add(Colors.Plum);
            _Items.Add(Colors.PowderBlue);
            _Items.Add(Colors.RoyalBlue);
            _Items.Add(Colors.SlateBlue);

            _Items.Add(Colors.Teal);
            _Items.Add(Colors.Turquoise);
        }

        /// <summary>
        /// Negative indices become 0. For example, GetColor(20) with 19 cached colors adds two
        /// random colors, making 21, and returns the last; later calls for 19 or 20 return those
        /// same colors.
        /// </summary>
        public static Color GetColor(int index)
        {
            if (index < 0)
                index = 0;

            if (index > _Items.Count - 1)
            {
                GenerateToCount(index);
            }

            if (index < 0 || index >= _Items.Count)
            {
                return Colors.Red;
            }
            else
            {
                return _Items[index];
            }
        }

        private static void GenerateToCount(int index)
        {
            // Seeded from the current tick count, so the generated colors differ between runs.
            // Alpha is always 255.
            Random myRandom = new Random((int)DateTime.Now.Ticks);
            while ((_Items.Count - 1) < index)
            {
                byte[] bytes = new byte[3];
                myRandom.NextBytes(bytes);

                _Items.Add(Color.FromArgb(255, bytes[0], bytes[1], bytes[2]));
            }
        }
    }
}
