/*
 * Message box contract. Each overload adds a title, then a button set, then an icon, and each
 * returns an InteractionResult.
 */
using VallaNo.Dialogs;
using System.Windows;

namespace VallaNo.Infrastructure
{
    public interface IMessageBoxService
    {
        InteractionResult Show(string message);

        InteractionResult Show(string title, string message);

        InteractionResult Show(string title, string message, MessageBoxButtons buttons);

        InteractionResult Show(string title, string message, MessageBoxButtons buttons, MessageBoxImage icon);

    }
}
