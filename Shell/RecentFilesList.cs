using System;
using System.Collections.ObjectModel;
using Prism.Commands;
using VallaNo.Infrastructure;

namespace VallaNo.Shell
{
    /// <summary>
    /// The recent-files list behind AddToMRUCommand and RemoveFromMRUCommand: newest first, each path
    /// once, at most MaxCount. It is kept as one '|'-joined text, read from and handed to the store.
    /// </summary>
    public class RecentFilesList : IRecentFilesViewModel
    {
        public const int MaxCount = 10;

        readonly Action<string> _store;

        public RecentFilesList(string stored, Action<string> store)
        {
            RecentFiles = new ObservableCollection<string>((stored ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
            _store = store;
            Commands.AddToMRUCommand.RegisterCommand(new DelegateCommand<string>(Add));
            Commands.RemoveFromMRUCommand.RegisterCommand(new DelegateCommand<string>(Remove));
        }

        public ObservableCollection<string> RecentFiles { get; set; }

        void Add(string path)
        {
            RecentFiles.Remove(path);
            RecentFiles.Insert(0, path);
            while (RecentFiles.Count > MaxCount) RecentFiles.RemoveAt(MaxCount);
            _store(string.Join("|", RecentFiles));
        }

        void Remove(string path)
        {
            if (RecentFiles.Remove(path)) _store(string.Join("|", RecentFiles));
        }
    }
}
