/*
 * Code-behind for the performance gauges panel, with handlers that copy the Gauges element to the
 * clipboard as an image or save it through ImageCapturer.
 */
using VallaNo.Infrastructure.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Modules.Merlin.Views
{
    public partial class PerformanceGauges : UserControl
    {
        public PerformanceGauges()
        {
            InitializeComponent();
        }

        private void OnCopyToClipboard(object sender, RoutedEventArgs e)
        {
            // The capture uses 96 DPI horizontally and vertically, which is WPF's
            // device-independent pixel density.
            Clipboard.SetImage(ImageCapturer.CaptureScreen(this.Gauges, 96, 96));
        }

        private void OnSaveAs(object sender, RoutedEventArgs e)
        {
            ImageCapturer.SaveAs(this.Gauges);
        }
    }
}
