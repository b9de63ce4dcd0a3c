/*
 * Gives the StoreServ summary widgets stock WPF base classes and the properties their views use.
 * PiesCollection, TotalChanges and ArrayContainer forward their values into the base class: the
 * items source, the gauge's Value and the header control's Content. Every other property only
 * holds what the views bind or set, and nothing here renders it.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VallaNo.Controls.StoreServ
{
    // The summary widgets of the StoreServ-model designer views, each in its plainest form: the
    // nearest WPF control with the properties the views set and bind.

    /// <summary>The capacity pies of an array: shows the pie slices it is given.</summary>
    public class CapacityBreakdown : ItemsControl
    {
        /// <summary>
        /// The callback copies each new value into ItemsSource, and a null value clears the items.
        /// Setting ItemsSource directly is not reflected back into PiesCollection.
        /// </summary>
        public static readonly DependencyProperty PiesCollectionProperty = DependencyProperty.Register(nameof(PiesCollection), typeof(IEnumerable), typeof(CapacityBreakdown),
            new PropertyMetadata(null, (d, e) => ((ItemsControl)d).ItemsSource = (IEnumerable)e.NewValue));
        /// <summary>
        /// These are registered without metadata, so they default to null and nothing reacts to
        /// their changes.
        /// </summary>
        public static readonly DependencyProperty ArrayConfigurationProperty = DependencyProperty.Register(nameof(ArrayConfiguration), typeof(object), typeof(CapacityBreakdown));
        public static readonly DependencyProperty CapacityHighWatermarkProperty = DependencyProperty.Register(nameof(CapacityHighWatermark), typeof(object), typeof(CapacityBreakdown));

        public IEnumerable PiesCollection { get => (IEnumerable)GetValue(PiesCollectionProperty); set => SetValue(PiesCollectionProperty, value); }
        public object ArrayConfiguration { get => GetValue(ArrayConfigurationProperty); set => SetValue(ArrayConfigurationProperty, value); }
        public object CapacityHighWatermark { get => GetValue(CapacityHighWatermarkProperty); set => SetValue(CapacityHighWatermarkProperty, value); }
        /// <summary>
        /// These are plain CLR properties, so markup can set them but they cannot be binding
        /// targets.
        /// </summary>
        public IList InnerPieColors { get; set; }
        public IList OuterPieColors { get; set; }
    }

    /// <summary>An array's summary: its header above the container of detail panes.</summary>
    public class SummaryInformation : HeaderedContentControl
    {
        public static readonly DependencyProperty ArrayConfigurationProperty = DependencyProperty.Register(nameof(ArrayConfiguration), typeof(object), typeof(SummaryInformation));
        public static readonly DependencyProperty PrimaryArrayProperty = DependencyProperty.Register(nameof(PrimaryArray), typeof(object), typeof(SummaryInformation));
        public static readonly DependencyProperty BillOfMaterialsProperty = DependencyProperty.Register(nameof(BillOfMaterials), typeof(object), typeof(SummaryInformation));
        /// <summary>
        /// With no metadata, this bool defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsDisplayingProgressProperty = DependencyProperty.Register(nameof(IsDisplayingProgress), typeof(bool), typeof(SummaryInformation));

        public object ArrayConfiguration { get => GetValue(ArrayConfigurationProperty); set => SetValue(ArrayConfigurationProperty, value); }
        public object PrimaryArray { get => GetValue(PrimaryArrayProperty); set => SetValue(PrimaryArrayProperty, value); }
        public object BillOfMaterials { get => GetValue(BillOfMaterialsProperty); set => SetValue(BillOfMaterialsProperty, value); }
        public bool IsDisplayingProgress { get => (bool)GetValue(IsDisplayingProgressProperty); set => SetValue(IsDisplayingProgressProperty, value); }
        /// <summary>
        /// ArrayContainer is a second name for Content, so setting either replaces the other. As a
        /// CLR wrapper it cannot be a binding target itself.
        /// </summary>
        public object ArrayContainer { get => Content; set => Content = value; }
        public Style VisualStyle { get; set; }
        public bool UnEditableFields { get; set; }
    }

    /// <summary>Panes that slide out of a panel's tab strip.</summary>
    public class RadSlidingPanel : HeaderedItemsControl
    {
        /// <summary>
        /// These only store their values; nothing in the base control reads them.
        /// </summary>
        public Dock ContentPosition { get; set; }
        public Dock TabsPosition { get; set; }
    }

    public class RadSlidingPane : HeaderedContentControl
    {
        /// <summary>
        /// These are stored values only; setting IsOpen does not show or hide anything here.
        /// </summary>
        public bool IsOpen { get; set; }
        public bool IsPinned { get; set; }
        public bool CanFloat { get; set; }
        public bool CanDockInDocumentHost { get; set; }
    }

    /// <summary>The performance of the array in its DataContext.</summary>
    public class PerformanceOverview : ContentControl
    {
    }

    /// <summary>The controllers' throughput as a gauge of the total changes.</summary>
    public class CPUThroughputGauge : RangeBase
    {
        /// <summary>
        /// Each change is copied into RangeBase.Value, which is held between Minimum and Maximum (0
        /// and 1 by default). So TotalChanges of 250 shows a Value of 1 unless Maximum is raised,
        /// while TotalChanges keeps 250.
        /// </summary>
        public static readonly DependencyProperty TotalChangesProperty = DependencyProperty.Register(nameof(TotalChanges), typeof(double), typeof(CPUThroughputGauge),
            new PropertyMetadata(0d, (d, e) => ((RangeBase)d).Value = (double)e.NewValue));

        public double TotalChanges { get => (double)GetValue(TotalChangesProperty); set => SetValue(TotalChangesProperty, value); }
    }

    /// <summary>A speedometer of one throughput figure between Minimum and Maximum.</summary>
    public class ThroughputSpeedometer : RangeBase
    {
        /// <summary>
        /// Unlike TotalChanges, MiddleValue is not copied into Value, so the speedometer's Value
        /// must be set on its own.
        /// </summary>
        public static readonly DependencyProperty MiddleValueProperty = DependencyProperty.Register(nameof(MiddleValue), typeof(double), typeof(ThroughputSpeedometer));

        public double MiddleValue { get => (double)GetValue(MiddleValueProperty); set => SetValue(MiddleValueProperty, value); }
        /// <summary>
        /// These angle, type and template settings are plain properties that nothing here reads.
        /// </summary>
        public double StartAngle { get; set; }
        public double StopAngle { get; set; }
        public string MyGaugeType { get; set; }
        public DataTemplate CenterDescriptionTemplate { get; set; }
        public DataTemplate ScaleLabelTemplate { get; set; }
    }
}
