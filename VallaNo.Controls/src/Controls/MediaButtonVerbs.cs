/*
 * Enumerates the verbs a media button can represent.
 */
using System.Windows;
using System.Windows.Controls;
using VallaNo.Windows.Input;

namespace VallaNo.Windows.Controls
{
    public enum MediaButtonVerbs : ushort
    {
        Play,

        Pause,

        Stop,
    }
}
