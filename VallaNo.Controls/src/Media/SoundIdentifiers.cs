using System.Windows;

using VallaNo.Windows.Media;

namespace VallaNo.Windows.Media
{
    /// <summary>
    /// Specifies a collection of standard sound identifiers.
    /// </summary>
    public enum SoundIdentifiers { Alert, Click, Error, Hover }
}
