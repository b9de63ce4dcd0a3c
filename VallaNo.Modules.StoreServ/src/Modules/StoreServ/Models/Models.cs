using System.Collections.ObjectModel;
using System.Windows.Media;
using VallaNo.StoreServ;

namespace VallaNo.Modules.StoreServ.Models
{
    /// <summary>
    /// One drive model and count that the capacity wizard offers for the requested capacity, with
    /// its scores (0 to 3; higher is better).
    /// </summary>
    public class CapacitySolution
    {
        public string Media { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        public string RaidLevel { get; set; }
        public int Quantity { get; set; }
        public int Nodes { get; set; }
        public int PerformanceScore { get; set; }
        public int PriceScore { get; set; }
        public int QuantityScore { get; set; }
        public double UsableTiB { get; set; }
        public double IOPS { get; set; }
        public double Price { get; set; }
        public double Delta { get; set; }
        public Availability Availability { get; set; }
        public bool isHA { get; set; }
    }

    /// <summary>
    /// One enclosure line of the enclosure dialog; Count is what the user picks.
    /// </summary>
    public class EnclosureItem : Prism.Mvvm.BindableBase
    {
        int _count;
        public string PartNumber { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Image { get; set; }
        public int Count { get => _count; set => SetProperty(ref _count, value); }
        public int MinSupported { get; set; }
        public int MaxSupported { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class PlotInfo
    {
        public string Label { get; set; }
        public double Value { get; set; }
    }

    public class MyChartData
    {
        public string Label { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// One performance gauge: its headline figure and the bar segments behind it.
    /// </summary>
    public class PerformanceSummary
    {
        public string Label { get; set; }
        public string FormatedValue { get; set; }
        public string Unit { get; set; }
        public bool IsPortLimited { get; set; }
        public ObservableCollection<PerformanceItem> Values { get; set; } = new ObservableCollection<PerformanceItem>();
    }

    public class PerformanceItem
    {
        public double Value { get; set; }
        public Brush Fill { get; set; }
    }
}
