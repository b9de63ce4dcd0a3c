/*
 * Shared enumerations that set selection, tab wizard, viewport, text input, scheduling and
 * retention options for the controls in this namespace.
 */
using System;


using System.Windows;

using Telerik.Windows.Controls;

using VallaNo.Windows.Controls;

namespace VallaNo.Windows.Controls
{
    public enum SelectionModels : ushort { None, Single, Multiple }

    /// <summary>
    /// The values combine bitwise, so Default is Cancel plus Next, value 5, and All is 15.
    /// </summary>
    [Flags]
    public enum TabWizardButtons : sbyte { None = 0, Cancel = 1, Back = 2, Next = 4, Finish = 8, Default = Cancel | Next, All = Cancel | Back | Next | Finish }

    /// <summary>
    /// Normal is another name for Tabbed, so both equal zero and compare equal.
    /// </summary>
    public enum TabControlModes : sbyte { Tabbed, Wizard, WizardNoHeader, Normal = Tabbed }

    /// <summary>
    /// Default sets only the two status bits, value 3, so panning and zooming stay off unless
    /// added.
    /// </summary>
    [Flags]
    public enum ViewportFlags : ushort { None = 0, MouseStatus = 1, ZoomStatus = 2, Default = MouseStatus | ZoomStatus, AllowPan = 4, AllowZoom = 8 }

    /// <summary>
    /// Members take implicit values from zero, so inserting one shifts every later value.
    /// </summary>
    public enum TextModes : ushort { Normal, Decimal, Integral, Percentage, Date, Time, DateTime, None = Normal, Any = Normal }

    public enum TextCasing : ushort { Normal, Upper, Lower }

    public enum PropertyConditionOperators : int { EqualTo, NotEqualTo, Contains, StartsWith, EndsWith }

    public enum ScheduleBandMode : int { Daily, Weekly, Monthly, Yearly }

    public enum RetentionSchemeTypes : ushort { Full, FullIncremental, FullDifferential, Progressive, Synthetic }

    public enum NameLengths : ushort { Letter, Short, Long }
}
