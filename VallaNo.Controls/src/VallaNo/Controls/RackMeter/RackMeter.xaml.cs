/*
 * User control that exposes a rack unit count and a meter visibility switch as dependency
 * properties, with its layout root bound to the control itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Controls.RackMeter
{
    /// <summary>
    /// Interaction logic for RackMeter.xaml
    /// </summary>
    public partial class RackMeter : UserControl
    {
        /// <summary>
        /// RackU defaults to 0, and ShowMeter defaults to true.
        /// </summary>
        public static readonly DependencyProperty RackUProperty = DependencyProperty.Register(nameof(RackU), typeof(int), typeof(RackMeter), new PropertyMetadata(0, OnChanged));
        public static readonly DependencyProperty ShowMeterProperty = DependencyProperty.Register(nameof(ShowMeter), typeof(bool), typeof(RackMeter), new PropertyMetadata(true));

        public RackMeter()
        {
            InitializeComponent();
            // Binding the layout root rather than the control lets the XAML bindings inside reach
            // RackU and ShowMeter, while the control's own DataContext stays whatever its host
            // supplies.
            LayoutRoot.DataContext = this;
        }

        public int RackU
        {
            get => (int)GetValue(RackUProperty);
            set => SetValue(RackUProperty, value);
        }

        static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        public bool ShowMeter
        {
            get => (bool)GetValue(ShowMeterProperty);
            set => SetValue(ShowMeterProperty, value);
        }
    }
}
