/*
 * Declares a retention period mode, where Default aliases Daily, and a ushort bit-flag set of data
 * retention model options.
 */
using System;
using System.Windows;


namespace VallaNo.Windows.Controls
{
    public enum DataRetentionCellModes : ushort
    {
        Daily,
        Weekly,
        Monthly,
        Yearly,
        Default = Daily,
    }

    [Flags]
    public enum DataRetentionModelFlags : ushort
    {
        None = 0,
        Incrementals = 1 << 0,
        Differentials = 1 << 1,
        Synthetics = 1 << 2,
        /// <summary>
        /// All combines only the three flags above; CloudDirect, VTLOnly and VFC lie outside it.
        /// </summary>
        All = Incrementals | Differentials | Synthetics,
        CloudDirect = 1 << 3,
        VTLOnly = 1 << 4,
        VFC = 1 << 5,
    }

}
