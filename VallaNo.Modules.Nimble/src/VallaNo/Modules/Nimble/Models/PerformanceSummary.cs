/*
 * A labelled performance figure with a preformatted value and a unit, plus a collection of
 * PerformanceItem entries; each entry carries its own value, unit, label and WPF brush for
 * drawing.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace VallaNo.Modules.Nimble.Models
{
    public class PerformanceSummary
    {
        public string FormatedValue { get; set; }
        public string Label { get; set; }
        public string Unit { get; set; }

        public ObservableCollection<PerformanceItem> Values { get; set; } = new ObservableCollection<PerformanceItem>();
    }

    public class PerformanceItem
    {
        public object Value { get; set; }
        public string Unit { get; set; }
        public string Label { get; set; }
        public Brush Fill { get; set; }
    }
}
