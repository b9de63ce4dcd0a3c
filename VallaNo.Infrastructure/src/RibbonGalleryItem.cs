/*
 * A ribbon gallery entry that can hold child entries; assigning Items builds a
 * CollectionViewSource that groups those children by their Group value. IsSelected, Items and
 * CollectionView are set through the base class's SetProperty.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;

namespace VallaNo.Infrastructure
{
    public class RibbonGalleryItem : ViewModelBase
    {
        private bool isSelected;
        public IEnumerable<RibbonGalleryItem> _items;

        /// <summary>
        /// Entries that never set Group fall under "Default" in the parent's grouped view.
        /// </summary>
        public string Group { get; set; } = "Default";

        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsHeader { get; set; }

        public System.Uri IconUrl { get; set; }
        public string TipTitle { get; set; }

        public string TipDescription { get; set; }

        public int Id { get; set; }
        public object Obj { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }

        public bool IsNew { get; set; }

        public IEnumerable<RibbonGalleryItem> Items
        {
            get { return _items; }
            // OnItemsReset is passed to SetProperty as the callback that builds a grouped view for
            // the new collection.
            set { SetProperty(ref _items, value, OnItemsReset); }
        }

        private void OnItemsReset()
        {
            var collectionView = new CollectionViewSource();
            // The grouping finds the children's Group property by name, so renaming Group leaves
            // this string stale.
            collectionView.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
            collectionView.Source = Items;
            CollectionView = collectionView;
        }

        private CollectionViewSource collectionViewSource;

        public CollectionViewSource CollectionView
        {
            get { return collectionViewSource; }
            set { SetProperty(ref collectionViewSource, value); }
        }

        public override string ToString()
        {
            // Returns Name, which is null until it is set.
            return Name;
        }
    }
}
