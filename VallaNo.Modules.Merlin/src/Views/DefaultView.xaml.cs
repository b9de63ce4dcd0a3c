using System.Windows.Controls;
using VallaNo.Modules.Merlin.ViewModels;
using VallaNo.Modules.StoreServ;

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
            viewModel.BOM.VisualAccessService = BomView;
            viewModel.EventAggregator.GetEvent<ExportDocumentEvent>().Subscribe(OnExportDocument);
        }

        // StoreServ publishes the same event, so only the active page exports its bill of materials.
        void OnExportDocument(object extension)
        {
            if (((MerlinViewModel)DataContext).IsActive) BomView.Export(extension.ToString());
        }
    }
}
