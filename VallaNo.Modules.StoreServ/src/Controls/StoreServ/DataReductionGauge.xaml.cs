/*
 * A WPF user control whose title, reduction ratio and reduction percent are dependency properties
 * that XAML can bind. Each change to the ratio runs a static callback that writes the derived
 * percent back on the same control; setting the percent directly leaves the ratio as it is.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Controls.StoreServ
{
    /// <summary>
    /// Interaction logic for DataReductionGauge.xaml
    /// </summary>
    public partial class DataReductionGauge : UserControl
    {
        public DataReductionGauge()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(String), typeof(DataReductionGauge), new PropertyMetadata("Data Reduction"));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty ReductionPercentProperty =
            DependencyProperty.Register("ReductionPercent", typeof(Double), typeof(DataReductionGauge),
                new PropertyMetadata(0.00));

        public double ReductionPercent
        {
            get { return (double)GetValue(ReductionPercentProperty); }
            set { SetValue(ReductionPercentProperty, value); }
        }

        /// <summary>
        /// The default ratio of 1 matches the default percent of 0, so the two agree before any
        /// change runs the callback.
        /// </summary>
        public static readonly DependencyProperty ReductionRatioProperty =
            DependencyProperty.Register("ReductionRatio", typeof(Double), typeof(DataReductionGauge),
                new PropertyMetadata(1.00, OnReductionRatioChanged));

        public double ReductionRatio
        {
            get { return (double)GetValue(ReductionRatioProperty); }
            set { SetValue(ReductionRatioProperty, value); }
        }

        private static void OnReductionRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as DataReductionGauge;
            // Yields a fraction, not a percentage: a ratio of 4 gives 1 - 0.25 = 0.75. Ratios
            // below 1 give negative values, and 0 gives negative infinity because the arithmetic
            // is double.
            control.ReductionPercent = 1 - 1 / control.ReductionRatio;
        }
    }
}
