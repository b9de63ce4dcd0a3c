/*
 * Declares Show and Close for a dialog, plus a RequestClose event and a CanCloseDialog check.
 */
using System;
using System.Windows;

namespace VallaNo.Dialogs
{
    public interface IDialogAware
    {
        bool CanCloseDialog();

        event Action RequestClose;
    }

    public interface IDialog
    {
        void Close();

        void Show();
    }
}
