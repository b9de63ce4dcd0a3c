// Stand-in for the Telerik ChartView types this program names, written for this project.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telerik.Windows.Controls.ChartView
{
    /// <summary>The data points a chart selection holds.</summary>
    public class ReadOnlyDataPointCollection : ReadOnlyCollection<object>
    {
        public ReadOnlyDataPointCollection() : base(new List<object>()) { }
    }

    public class PaletteEntry
    {
        public PaletteEntry(Brush fill) => Fill = fill;
        public Brush Fill { get; }
    }

    /// <summary>The fills given to a chart's series in turn.</summary>
    public class ChartPalette
    {
        public ChartPalette(params Color[] colors) => GlobalEntries = colors.Select(c => new PaletteEntry(new SolidColorBrush(c))).ToList();
        public IList<PaletteEntry> GlobalEntries { get; }
    }

    public static class ChartPalettes
    {
        public static ChartPalette Windows8 { get; } = new ChartPalette(Colors.SteelBlue, Colors.DarkOrange, Colors.SeaGreen, Colors.Crimson, Colors.MediumPurple,
            Colors.Goldenrod, Colors.Teal, Colors.HotPink, Colors.SlateGray, Colors.OliveDrab, Colors.Sienna, Colors.RoyalBlue);
    }

    public class ChartSeriesLabelDefinition
    {
        public DataTemplate Template { get; set; }
    }

    /// <summary>A bar series; its items are shown with the template of its first label definition.</summary>
    public class BarSeries : ItemsControl
    {
        public BarSeries()
        {
            var labels = new ObservableCollection<ChartSeriesLabelDefinition>();
            labels.CollectionChanged += (s, e) => ItemTemplate = labels.FirstOrDefault()?.Template;
            LabelDefinitions = labels;
        }

        public ObservableCollection<ChartSeriesLabelDefinition> LabelDefinitions { get; }
    }
}
