/*
 * Declares two enums: the icon kinds an alert can show and the modes an alert can be presented in.
 */
using System.Windows;

namespace VallaNo.Windows.Controls
{
    public enum AlertIconKinds
    {
        Positive,
        Information,
        Warning,
        Error
    }

    public enum AlertMode
    {
        Critical,
        Warning,
        Info,
        Notification,
        Text,
        Success,
        Locked
    }
}
