/*
 * Code-behind of a user control; the constructor only calls InitializeComponent to build its XAML
 * content.
 */
using System.Windows.Controls;

namespace VallaNo.Modules.Nimble.Views.Dialogs
{
    public partial class DataReductionCalculatorView : UserControl
    {
        public DataReductionCalculatorView()
        {
            InitializeComponent();
        }
    }
}
