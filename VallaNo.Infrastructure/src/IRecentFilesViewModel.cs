/*
 * Exposes a settable ObservableCollection of strings, which raises change notifications when items
 * are added or removed.
 */
using System.Collections.ObjectModel;

namespace VallaNo.Infrastructure
{
    public interface IRecentFilesViewModel
    {
        ObservableCollection<string> RecentFiles { get; set; }
    }
}
