using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VallaNo.Infrastructure
{
    /// <summary>
    /// Menu items of one level. Each added item gets this collection as its Parent, so radio groups
    /// are kept within the level.
    /// </summary>
    public class MenuItemsCollection : ObservableCollection<MenuItem>
    {
        public MenuItemsCollection() { }

        public MenuItemsCollection(MenuItem owner) { }

        public MenuItemsCollection(IEnumerable<MenuItem> items)
        {
            AddRange(items);
        }

        public void AddRange(IEnumerable<MenuItem> items)
        {
            if (items == null) return;
            foreach (var item in items) Add(item);
        }

        protected override void InsertItem(int index, MenuItem item)
        {
            item.Parent = this;
            base.InsertItem(index, item);
        }
    }
}
