/*
 * Code-behind for the summary header. Its watermark text boxes give up keyboard focus when Enter
 * or Escape is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VallaNo.Modules.Merlin.Views
{
    /// <summary>
    /// Interaction logic for SummaryHeader.xaml
    /// </summary>
    public partial class SummaryHeader : UserControl
    {
        public SummaryHeader()
        {
            InitializeComponent();
        }

        private void RadWatermarkTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var senderAsTextBox = (Telerik.Windows.Controls.RadWatermarkTextBox)sender;

            switch (e.Key)
            {
                case Key.Enter:
                case Key.Escape:
                    // Both keys clear keyboard focus instead of inserting text or being handled
                    // elsewhere. Marking the event handled stops later handlers from receiving the
                    // key.
                    Keyboard.ClearFocus();
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }
    }
}
