/*
 * Selects between activity-style and progressive progress display.
 */
using System.Windows;

namespace VallaNo.Windows.Controls
{
    public enum ProgressStyles : ushort
    {
        Activity,

        Progressive
    }
}
