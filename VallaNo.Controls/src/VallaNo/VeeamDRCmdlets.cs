/*
 * Direction enum in which Copy aliases ToVisual and Paste aliases ToData, plus a left and right
 * alignment enum.
 */
using System.Security;

namespace VallaNo
{
    public enum StateDirections : ushort
    {
        ToVisual,
        ToData,
        Copy = ToVisual,
        Paste = ToData,
    }

    public enum AbsoluteHorizontalAlignment
    {
        Left,
        Right,
    }
}
