/*
 * Adds extension-method syntax for finding an ancestor of type T by forwarding to
 * ControlUtility.FindParent.
 */
using System.Windows;
using VallaNo.Windows;

namespace VallaNo.Extensions
{
    public static class XamlExtensions
    {
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            return ControlUtility.FindParent<T>(child);
        }
    }
}
