/*
 * Code-behind of the data reduction calculator view; its only work is loading the component
 * defined in XAML.
 */
using System.Windows.Controls;

namespace VallaNo.Modules.StoreServ.Views
{
    /// <summary>
    /// Interaction logic for DataReductionCalculatorView.xaml
    /// </summary>
    public partial class DataReductionCalculatorView : UserControl
    {
        public DataReductionCalculatorView()
        {
            InitializeComponent();
        }
    }
}
