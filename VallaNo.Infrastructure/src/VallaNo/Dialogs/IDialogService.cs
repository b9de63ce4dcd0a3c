/*
 * Dialog contract. It returns selected paths, a nullable result from a save dialog, or an
 * InteractionResult from a task dialog, and it also opens ribbon dialogs and error task dialogs.
 */
using System.Collections.Generic;
using System.Windows;

namespace VallaNo.Dialogs
{
    public interface IDialogService
    {
        FrameworkElement GetDialogInstance();

        /// <summary>
        /// Defaults are single selection, a null title and the places list shown. The result is a
        /// sequence, so several folders can be returned when multiselect is true.
        /// </summary>
        IEnumerable<string> ShowOpenFolderDialog(bool multiselect = false
            , string title = null
            , bool showplaceslist = true);

        /// <summary>
        /// Open and save both take IFileDialog settings, but only open returns paths. Save returns
        /// a nullable bool.
        /// </summary>
        IEnumerable<string> ShowOpenFileDialog(IFileDialog settings);

        bool? ShowSaveFileDialog(IFileDialog settings);

        void ShowRibbonDialog(string navigationUri, string windowTitle, bool ShowInTaskbar = true, bool ShowActivated = true);

        /// <summary>
        /// The expander labels default to "Show details" and "Hide details". The result is an
        /// InteractionResult, which has fewer members than TaskDialogButtons.
        /// </summary>
        InteractionResult ShowTaskDialog(string dialogTitle
            , TaskDialogIcons icon
            , string InstructionText
            , string text
            , string ExpandText
            , TaskDialogButtons buttons
            , string detailsCollapsedLabel = "Show details"
            , string detailsExpandedLabel = "Hide details");

        void ShowErrorTaskDialog(string InstructionText, string text, string ExpandText);
    }
}
