/*
 * A plain tree node for navigation, holding a caption, a navigation path, expand and edit flags,
 * and child nodes. Items starts empty, and no property raises change notifications.
 */
using System.Collections.ObjectModel;

namespace VallaNo.Infrastructure
{
    public class NavigationItem : INavigationItem
    {
        public NavigationItem()
        {
            this.Items = new ObservableCollection<NavigationItem>();
        }

        #region INavigationItem Members

        public string Caption { get; set; }

        public bool IsExpanded { get; set; }

        public bool IsEditing { get; set; }

        public string NavigationPath { get; set; }

        public ObservableCollection<NavigationItem> Items { get; set; }
        #endregion
    }
}
