using System.Windows;
using System.Windows.Controls;

using VallaNo.Windows.Input;

// Commands

namespace VallaNo.Windows.Input
{
    /// <summary>
    /// Specifies the modaless command types.
    /// </summary>
    public enum ModalCommands : ushort { Cancel, Complete }
}
