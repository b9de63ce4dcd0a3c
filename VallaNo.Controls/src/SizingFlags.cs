/*
 * Bit flags naming window edges for sizing; a corner combines two of them, for example South |
 * East gives 3.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace VallaNo.Windows
{
    [Flags]
    public enum SizingFlags
    {
        None = 0,

        East = 1 << 0, // 1

        South = 1 << 1, // 2

        West = 1 << 2, // 4

        North = 1 << 3, // 8
    }

}
