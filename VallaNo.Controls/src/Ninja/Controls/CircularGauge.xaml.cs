/*
 * A WPF user control that exposes its gauge settings as dependency properties: range and value,
 * stroke and centre brushes, and a caption. Text is kept in step with Processed through two change
 * callbacks. A change to StringFormat always reformats the current Processed value into Text. A
 * change to Processed reformats only while StringFormat is non-blank; otherwise Text keeps
 * whatever was assigned to it directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Ninja.Controls
{
    /// <summary>
    /// Interaction logic for CircularGauge.xaml
    /// </summary>
    public partial class CircularGauge : UserControl
    {
        /// <summary>
        /// Defaults to empty and is overwritten by either callback whenever formatting applies.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string), typeof(CircularGauge),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// StringFormatChanged is registered here, so a new format rewrites Text at once without
        /// waiting for Processed to change.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register("StringFormat",
            typeof(string), typeof(CircularGauge),
            new UIPropertyMetadata(string.Empty, StringFormatChanged));

        public static readonly DependencyProperty CenterColorProperty = DependencyProperty.Register("CenterColor",
            typeof(SolidColorBrush), typeof(CircularGauge),
            new PropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// Defaults to 0.0, an empty range until a caller sets it.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double),
            typeof(CircularGauge), new PropertyMetadata(0.0));

        /// <summary>
        /// The default is cast to double because WPF requires the metadata default to match the
        /// registered type exactly; a boxed int 0 would make registration throw.
        /// </summary>
        public static readonly DependencyProperty ProcessedProperty = DependencyProperty.Register("Processed", typeof(double),
            typeof(CircularGauge), new UIPropertyMetadata((double)0, ProcessedChanged));

        /// <summary>
        /// The ring is 8 units thick unless overridden.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness",
            typeof(double), typeof(CircularGauge), new PropertyMetadata(8.0));

        public static readonly DependencyProperty StrokeColorProperty = DependencyProperty.Register("StrokeColor",
            typeof(SolidColorBrush), typeof(CircularGauge), new PropertyMetadata(Brushes.RoyalBlue));

        public CircularGauge()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        private static void StringFormatChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var circularGauge = obj as CircularGauge;

            // This runs even when the new format is empty; double.ToString with an empty format
            // behaves like "G" under the current culture. For example, with "F1" a Processed of
            // 3.14159 gives "3.1".
            circularGauge.Text = circularGauge.Processed.ToString(circularGauge.StringFormat);
        }
        public SolidColorBrush CenterColor
        {
            get { return (SolidColorBrush)GetValue(CenterColorProperty); }
            set { SetValue(CenterColorProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }


        public double Processed
        {
            get { return (double)GetValue(ProcessedProperty); }
            set { SetValue(ProcessedProperty, value); }
        }

        private static void ProcessedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var circularGauge = obj as CircularGauge;
            // A blank or null format leaves Text untouched, so a caption set directly survives
            // value updates. For example, with StringFormat "F0", setting Processed to 41.6 yields
            // Text "42".
            if(!string.IsNullOrWhiteSpace(circularGauge.StringFormat) )
                circularGauge.Text = circularGauge.Processed.ToString(circularGauge.StringFormat);
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public SolidColorBrush StrokeColor
        {
            get { return (SolidColorBrush)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }

        private void Gauge_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void progressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
    }
}
