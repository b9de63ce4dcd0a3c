/*
 * Data for a legend: a title with colored, numbered entries, each of which can hold child entries
 * to form a tree.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace VallaNo.Controls.ConfigView.Model
{
    public class Legend
    {
        public string Title { get; set; }
        public ObservableCollection<LegendItem> Items { get; set; }

        public Legend()
        {
            Items = new ObservableCollection<LegendItem>();
        }

        public Legend(IEnumerable<LegendItem> legendItems)
        {
            // The given items are copied into a new collection; a null argument throws.
            Items = new ObservableCollection<LegendItem>(legendItems);
        }
    }

    public class LegendItem
    {
        public string Text { get; set; }
        public Brush SymbolColor { get; set; }
        public double Number { get; set; }
        /// <summary>
        /// Null unless set, so consumers must treat a leaf as having either no Items or an empty
        /// list.
        /// </summary>
        public ObservableCollection<LegendItem> Items { get; set; }
    }
}
