using System.Windows.Controls;
using VallaNo.Modules.StoreServ.ViewModels;

namespace VallaNo.Modules.StoreServ.Views
{
    /// <summary>
    /// Interaction logic for DefaultView.xaml
    /// </summary>
    public partial class DefaultView : UserControl
    {
        public DefaultView(StoreServViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
