/*
 * Enumerates the visual dispositions a button can take, stored as ushort values.
 */
namespace VallaNo.Windows.Controls
{
    public enum ButtonDispositions : ushort
    {
        Normal,
        Hazard,
        Positive,
        Warning,
    }
}
