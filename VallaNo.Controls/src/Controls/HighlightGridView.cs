/*
 * Extends the Telerik RadGridView to flag rows that are new since the previous load. After each
 * load it records the ToString value of every row. When the next data set loads, each incoming
 * item whose ToString is not in that record gets Highlight true and the rest false. Items must
 * implement IHighlightable, because the casts fail otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace VallaNo.Windows.Controls
{
    public class HighlightGridView : RadGridView
    {
        public HighlightGridView()
        {
            base.DataLoading += OnDataLoading;
            base.DataLoaded += OnDataLoaded;
        }

        public bool HighlightNewItems
        {
            get { return (bool)GetValue(HighlightNewItemsProperty); }
            set { SetValue(HighlightNewItemsProperty, value); }
        }
        public static readonly DependencyProperty HighlightNewItemsProperty =
            DependencyProperty.Register(nameof(HighlightNewItems), typeof(bool), typeof(HighlightGridView), new PropertyMetadata(true));

        /// <summary>
        /// Acts as a one-shot trigger: setting it to true runs ResetHighlights, which sets it back
        /// to false so the next true is again a change.
        /// </summary>
        public bool IsResetHighlights
        {
            get { return (bool)GetValue(IsResetHighlightsProperty); }
            set { SetValue(IsResetHighlightsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsResetHighlights.
        public static readonly DependencyProperty IsResetHighlightsProperty =
            DependencyProperty.Register(nameof(IsResetHighlights), typeof(bool), typeof(HighlightGridView),
                new PropertyMetadata(false, OnResetHighLights));

        private static void OnResetHighLights(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as HighlightGridView).ResetHighlights();
        }

        public IEnumerable<string> PreviousDatagridItems { get; set; }

        /// <summary>
        /// Snapshot of row keys taken after each load; it is copied into a list, so later changes
        /// to Items do not alter it.
        /// </summary>
        private void OnDataLoaded(object sender, System.EventArgs e)
        {
            if (HighlightNewItems)
            {
                PreviousDatagridItems = Items.Cast<IHighlightable>().Select(x => x.ToString()).ToList();
            }
        }

        private void OnDataLoading(object sender, GridViewDataLoadingEventArgs e)
        {
            // On the first load or after a reset there is no snapshot, so nothing is highlighted;
            // an empty previous set also skips highlighting.
            if (HighlightNewItems && e.ItemsSource is not null && PreviousDatagridItems is not null && PreviousDatagridItems.Any())
            {
                foreach (IHighlightable i in e.ItemsSource)
                {
                    // Items are compared only by ToString, so two items with equal strings count
                    // as the same row.
                    i.Highlight = !PreviousDatagridItems?.Contains(i.ToString()) ?? false;
                }
            }
        }

        public void ResetHighlights()
        {
            PreviousDatagridItems = null;
            Items.Cast<IHighlightable>().ToList().ForEach(x => x.Highlight = false);

            IsResetHighlights = false;
        }
    }
}
