/*
 * Bit flags for item commands; Exists pairs Edit with Remove, and AddRemove pairs Add with Remove.
 */
using System;

namespace VallaNo.Windows.Controls
{
    [Flags]
    public enum ItemCommandFlags : ushort
    {
        None = 0,

        Add = 1 << 0,

        Edit = 1 << 1,

        Remove = 1 << 2,

        All = Add | Edit | Remove,

        Exists = Edit | Remove,

        AddRemove = Add | Remove,
    }

}
