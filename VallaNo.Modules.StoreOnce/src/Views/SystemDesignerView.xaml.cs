/*
 * Code-behind that loads its XAML and binds it to the injected view model.
 */
using System.Windows.Controls;
using VallaNo.Modules.StoreOnce.ViewModels;

namespace VallaNo.Modules.StoreOnce.Views
{
    public partial class SystemDesignerView : UserControl
    {
        public SystemDesignerView(SystemDesignerViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
