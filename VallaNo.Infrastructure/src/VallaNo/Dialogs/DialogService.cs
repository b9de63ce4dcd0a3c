/*
 * Implements IDialogService with standard WPF, Windows Forms and MessageBox dialogs. File dialogs
 * copy their settings from an IFileDialog and write the chosen names back into it. Ribbon dialogs
 * build a window whose content hosts a Prism region, show it, and then navigate that region to the
 * requested view. Task dialogs are flattened into a plain message box.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Prism.Regions;
using VallaNo.Infrastructure;

namespace VallaNo.Dialogs
{
    /// <summary>
    /// Shows the common file and folder dialogs, task dialogs (as message boxes) and ribbon dialogs
    /// (a window whose region navigates to the view).
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly IRegionManager _regionManager;

        public DialogService(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }

        /// <summary>
        /// Returns null when there is no application or no main window yet.
        /// </summary>
        public FrameworkElement GetDialogInstance() => Application.Current?.MainWindow;

        /// <summary>
        /// The folder browser picks a single folder, so multiselect and showplaceslist are not used
        /// here and the result holds at most one path. Cancelling gives an empty sequence, not
        /// null.
        /// </summary>
        public IEnumerable<string> ShowOpenFolderDialog(bool multiselect = false, string title = null, bool showplaceslist = true)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = title ?? string.Empty })
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? new[] { dialog.SelectedPath } : new string[0];
            }
        }

        public IEnumerable<string> ShowOpenFileDialog(IFileDialog settings)
        {
            var dialog = new OpenFileDialog { Multiselect = settings.Multiselect };
            if (Show(dialog, settings) != true) return null; // the callers read null as cancelled
            // Holds every selected name; with Multiselect off, it holds just one.
            return dialog.FileNames;
        }

        /// <summary>
        /// The chosen path comes back through settings.FileName and settings.FileNames, not through
        /// the return value.
        /// </summary>
        public bool? ShowSaveFileDialog(IFileDialog settings) => Show(new SaveFileDialog(), settings);

        private static bool? Show(FileDialog dialog, IFileDialog settings)
        {
            dialog.AddExtension = settings.AddExtension;
            dialog.CheckFileExists = settings.CheckFileExists;
            dialog.CheckPathExists = settings.CheckPathExists;
            // Null settings are turned into empty strings before they reach the dialog's
            // properties.
            dialog.DefaultExt = settings.DefaultExt ?? string.Empty;
            dialog.FileName = settings.FileName ?? string.Empty;
            dialog.Filter = settings.Filter ?? string.Empty;
            dialog.InitialDirectory = settings.InitialDirectory ?? string.Empty;
            dialog.Title = settings.Title ?? string.Empty;
            var result = dialog.ShowDialog(Application.Current?.MainWindow);
            // Only a confirmed choice writes back into settings; on false or null, the caller's
            // FileName stays as it was.
            if (result == true)
            {
                settings.FileName = dialog.FileName;
                settings.FileNames = dialog.FileNames;
            }
            return result;
        }

        public void ShowRibbonDialog(string navigationUri, string windowTitle, bool ShowInTaskbar = true, bool ShowActivated = true)
        {
            const string region = "RibbonDialogRegion";
            var host = new System.Windows.Controls.ContentControl();
            // The host gets a region name and the shared region manager, so Prism can create the
            // region from it once the window is shown.
            RegionManager.SetRegionName(host, region);
            RegionManager.SetRegionManager(host, _regionManager);
            var window = new Window { Title = windowTitle, Content = host, ShowInTaskbar = ShowInTaskbar, ShowActivated = ShowActivated, Owner = Application.Current?.MainWindow };
            // Removing the region on close frees the fixed name, so the next ribbon dialog can
            // register it again.
            window.Closed += (s, e) => _regionManager.Regions.Remove(region);
            window.Show();
            // Navigation is requested only after the window is shown, and it places the view into
            // the host's region.
            _regionManager.RequestNavigate(region, navigationUri);
        }

        public InteractionResult ShowTaskDialog(string dialogTitle, TaskDialogIcons icon, string InstructionText, string text, string ExpandText,
            TaskDialogButtons buttons, string detailsCollapsedLabel = "Show details", string detailsExpandedLabel = "Hide details")
        {
            // Empty parts are dropped and the rest joined by blank lines; e.g. "Save failed" plus
            // "Disk full" with no expand text gives "Save failed\n\nDisk full". The details labels
            // are not used, since a message box has no expander.
            var message = string.Join("\n\n", new[] { InstructionText, text, ExpandText }.Where(s => !string.IsNullOrEmpty(s)));
            // The Yes flag chooses YesNo, or YesNoCancel if Cancel is also set. Without Yes,
            // Cancel gives OKCancel, and any other combination gives OK alone.
            var button = buttons.HasFlag(TaskDialogButtons.Yes) ? (buttons.HasFlag(TaskDialogButtons.Cancel) ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo)
                : buttons.HasFlag(TaskDialogButtons.Cancel) ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
            var image = icon == TaskDialogIcons.Error ? MessageBoxImage.Error : icon == TaskDialogIcons.Warning ? MessageBoxImage.Warning
                : icon == TaskDialogIcons.Information ? MessageBoxImage.Information : MessageBoxImage.None;
            // Unlike MessageBoxService, this shows the box without an owner window.
            return MessageBoxService.ToResult(MessageBox.Show(message, dialogTitle, button, image));
        }

        public void ShowErrorTaskDialog(string InstructionText, string text, string ExpandText)
            => ShowTaskDialog(FrameworkResources.VallaNo, TaskDialogIcons.Error, InstructionText, text, ExpandText, TaskDialogButtons.Ok);
    }
}
