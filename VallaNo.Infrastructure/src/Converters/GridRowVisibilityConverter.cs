/*
 * Two enums: a ushort bit-flag set of row states, and a choice between Visibility and Opacity.
 */
using System;
using System.Windows;
using Telerik.Windows.Controls;

namespace VallaNo.Infrastructure.Converters
{
    [Flags]
    public enum GridRowVisibilityModes : ushort
    {
        None = 0,
        MouseOver = 1,
        Selected = 2,
        /// <summary>
        /// Default is 3, with both MouseOver and Selected set. Addition gives the same result as OR
        /// here because the two bits do not overlap.
        /// </summary>
        Default = MouseOver + Selected
    }

    public enum GridRowVisibilityActualization
    {
        Visibility,
        Opacity
    }

}
