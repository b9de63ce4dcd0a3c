/*
 * Loads the XAML content and uses the injected view model as its data context.
 */
using System.Windows.Controls;
using VallaNo.Modules.StoreOnce.ViewModels;

namespace VallaNo.Modules.StoreOnce.Views
{
    public partial class SystemView : UserControl
    {
        public SystemView(SystemViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
