/*
 * Attached property that turns a DataTemplate set on a Telerik BarSeries into that series' label
 * definition. Setting the property fires TemplateChanged, which clears the series' label
 * definitions and, for a non-null template, adds one ChartSeriesLabelDefinition that wraps it.
 * Setting null therefore leaves the series with no label definitions.
 */
using System.Windows;
using Telerik.Windows.Controls.ChartView;

namespace VallaNo.Modules.Nimble.InfosightWizard.Utilities
{    
    /// <summary>
    /// Enables custom DataTemplates to be applied to Telerik ChartView's BarSeries labels 
    /// </summary>
    public static class ChartBarSeriesLabelDefinition
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.RegisterAttached("Template",
                                                                                      typeof (DataTemplate),
                                                                                      typeof (ChartBarSeriesLabelDefinition),
                                                                                      new PropertyMetadata(null, TemplateChanged));

        public static DataTemplate GetTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(TemplateProperty);
        }

        public static void SetTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(TemplateProperty, value);
        }

        static void TemplateChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            // The cast requires the property to be attached only to a BarSeries; any other target
            // type throws InvalidCastException.
            var series = (BarSeries)target;
            // Clearing first keeps a single definition per series when the template is replaced,
            // rather than stacking a new one on each change.
            series.LabelDefinitions.Clear();

            var template = (DataTemplate)args.NewValue;
            if (template != null)
            {
                series.LabelDefinitions.Add(new ChartSeriesLabelDefinition { Template = template });
            }
        }
    }
}
