/*
 * Every Show overload narrows down to the four-argument one. That overload maps the application's
 * button set onto WPF's, shows the box, and maps WPF's result back to an InteractionResult.
 */
using System.Windows;
using VallaNo.Dialogs;

namespace VallaNo.Infrastructure
{
    /// <summary>
    /// Shows a WPF message box over the main window.
    /// </summary>
    public class MessageBoxService : IMessageBoxService
    {
        public InteractionResult Show(string message) => Show(FrameworkResources.VallaNo, message);

        public InteractionResult Show(string title, string message) => Show(title, message, MessageBoxButtons.OK);

        public InteractionResult Show(string title, string message, MessageBoxButtons buttons)
            => Show(title, message, buttons, MessageBoxImage.None);

        public InteractionResult Show(string title, string message, MessageBoxButtons buttons, MessageBoxImage icon)
        {
            // Any MessageBoxButtons value other than the three named here falls back to OK alone.
            var button = buttons == MessageBoxButtons.OKCancel ? MessageBoxButton.OKCancel
                : buttons == MessageBoxButtons.YesNo ? MessageBoxButton.YesNo
                : buttons == MessageBoxButtons.YesNoCancel ? MessageBoxButton.YesNoCancel : MessageBoxButton.OK;
            // When there is no application or main window, the box is shown without an owner;
            // otherwise it is modal to the main window.
            var owner = Application.Current?.MainWindow;
            return ToResult(owner == null ? MessageBox.Show(message, title, button, icon) : MessageBox.Show(owner, message, title, button, icon));
        }

        /// <summary>
        /// DialogService uses this mapping too. Any result outside OK, Yes, No and Cancel becomes
        /// InteractionResult.None.
        /// </summary>
        internal static InteractionResult ToResult(MessageBoxResult result)
            => result == MessageBoxResult.OK ? InteractionResult.OK
             : result == MessageBoxResult.Yes ? InteractionResult.Yes
             : result == MessageBoxResult.No ? InteractionResult.No
             : result == MessageBoxResult.Cancel ? InteractionResult.Cancel : InteractionResult.None;
    }
}
