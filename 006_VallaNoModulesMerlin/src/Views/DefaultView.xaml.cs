using System.Windows.Controls;
using VallaNo.Modules.Merlin.ViewModels;

namespace VallaNo.Modules.Merlin.Views
{
    /// <summary>
    /// Interaction logic for DefaultView.xaml
    /// </summary>
    public partial class DefaultView : UserControl
    {
        public DefaultView(MerlinViewModel viewModel, WorkloadsViewModel workloads)
        {
            InitializeComponent();
            DataContext = viewModel;
            WorkloadsView.DataContext = workloads;
        }
    }
}
