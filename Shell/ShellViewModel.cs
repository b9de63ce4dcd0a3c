/*
 * Backs the shell window by sending navigation into the content region and copying backstage,
 * title and status events into bindable properties. Opening a project asks ProjectRouter for the
 * owning module's page, adds the path to the recent files, then navigates. Any failure shows an
 * error and drops the path from the recent list again. The recent list persists itself to the
 * recent settings.
 */
using System;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using VallaNo.ApplicationModel;
using VallaNo.Dialogs;
using VallaNo.Infrastructure;

namespace VallaNo.Shell
{
    /// <summary>
    /// The shell's duties: navigation into the content region, the backstage state, the window title,
    /// the status bar, the recent files and opening a project file into its module.
    /// </summary>
    public class ShellViewModel : BindableBase
    {
        const string AppTitle = "VallaNo";
        readonly IEventAggregator _events;
        readonly IDialogService _dialogs;
        readonly IMessageBoxService _messages;

        public ShellViewModel(IEventAggregator events, IRegionManager regions, IDialogService dialogs, IMessageBoxService messages)
        {
            _events = events;
            _dialogs = dialogs;
            _messages = messages;
            // The list is read from the stored RecentFiles setting and writes the '|'-joined list
            // back through this lambda whenever it changes.
            RecentFiles = new RecentFilesList(RecentSettings.GetString("RecentFiles"), s => RecentSettings.SetString("RecentFiles", s));
            // The home page publishes no title of its own: it shows the program's.
            Commands.NavigateCommand.RegisterCommand(new DelegateCommand<string>(path =>
            {
                regions.RequestNavigate(RegionNames.ContentRegion, path);
                if (path == NavParameterNames.HomePage) SetTitle(null);
            }));
            // Handlers run on the UI thread because they set properties the window binds to.
            events.GetEvent<BackStageOpenEvent>().Subscribe(open => IsBackstageOpen = open, ThreadOption.UIThread);
            events.GetEvent<BackStageEnabledEvent>().Subscribe(enabled => IsBackstageEnabled = enabled, ThreadOption.UIThread);
            // Title updates and view activations both go through SetTitle, so a null or empty
            // title falls back to the program name.
            events.GetEvent<TitleUpdateEvent>().Subscribe(SetTitle, ThreadOption.UIThread);
            events.GetEvent<ViewActivateEvent>().Subscribe(SetTitle, ThreadOption.UIThread);
            events.GetEvent<StatusBarMessageUpdateEvent>().Subscribe(message => StatusMessage = message, ThreadOption.UIThread);
            OpenProjectCommand = new DelegateCommand(OnOpenProject);
            OpenRecentCommand = new DelegateCommand<string>(OpenProject);
            HomeCommand = new DelegateCommand(() => Commands.NavigateCommand.Execute(NavParameterNames.HomePage));
            ShowBackstageCommand = new DelegateCommand(() => IsBackstageOpen = true);
            CloseBackstageCommand = new DelegateCommand(() => IsBackstageOpen = false);
        }

        public RecentFilesList RecentFiles { get; }
        public DelegateCommand OpenProjectCommand { get; }
        public DelegateCommand<string> OpenRecentCommand { get; }
        public DelegateCommand HomeCommand { get; }
        public DelegateCommand ShowBackstageCommand { get; }
        public DelegateCommand CloseBackstageCommand { get; }

        string _title = AppTitle;
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        string _statusMessage;
        public string StatusMessage { get => _statusMessage; set => SetProperty(ref _statusMessage, value); }

        bool _isBackstageEnabled = true;
        /// <summary>Whether the backstage may be left for the page behind it.</summary>
        public bool IsBackstageEnabled { get => _isBackstageEnabled; set => SetProperty(ref _isBackstageEnabled, value); }

        bool _isBackstageOpen;
        public bool IsBackstageOpen
        {
            get => _isBackstageOpen;
            set
            {
                // Publishes only on a real change. The state goes out on a separate event from
                // BackStageOpenEvent, so the subscription above does not feed back into itself.
                if (SetProperty(ref _isBackstageOpen, value)) _events.GetEvent<BackStageStateEvent>().Publish(value);
            }
        }

        void SetTitle(string title) => Title = string.IsNullOrEmpty(title) ? AppTitle : title;

        void OnOpenProject()
        {
            var files = _dialogs.ShowOpenFileDialog(new FileDialogSettings
            {
                Title = "Open Project File",
                Filter = "VallaNo Documents (*.ns)|*.ns|All Files (*.*)|*.*",
                CheckFileExists = true,
                DefaultExt = "ns"
            });
            // Only the first chosen file is opened; a null or empty result opens nothing.
            if (files?.FirstOrDefault() is string path) OpenProject(path);
        }

        /// <summary>Navigates to the main page of the module that owns the project file, which opens it.</summary>
        public void OpenProject(string path)
        {
            try
            {
                // An unreadable file or an unowned Type lands in the catch. The path joins the
                // recent list only after a target is found.
                var target = ProjectRouter.NavigationPath(path) ?? throw new InvalidOperationException("No module opens the project " + path + ".");
                Commands.AddToMRUCommand.Execute(path);
                Commands.NavigateCommand.Execute(target);
            }
            catch (Exception e)
            {
                _messages.Show("Error", e.Message, MessageBoxButtons.Ok, MessageBoxImage.Error);
                // This undoes the recent-list entry when navigation fails, and it drops stale
                // recent entries whose files are gone. A path not in the list causes no store.
                Commands.RemoveFromMRUCommand.Execute(path);
            }
        }
    }
}
