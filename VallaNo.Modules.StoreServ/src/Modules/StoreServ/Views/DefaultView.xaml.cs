using System;
using System.Windows.Controls;
using VallaNo.Infrastructure.Helpers;
using VallaNo.Infrastructure.Interfaces;
using VallaNo.Infrastructure.Services;
using VallaNo.Modules.StoreServ.ViewModels;

namespace VallaNo.Modules.StoreServ.Views
{
    /// <summary>
    /// Interaction logic for DefaultView.xaml. It is the bill of materials' access to the grid
    /// (copy, export) and exports it when the page's document export is asked for.
    /// </summary>
    public partial class DefaultView : UserControl, IVisualAccessService
    {
        public DefaultView(StoreServViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.BOM.VisualAccessService = this;
            viewModel.EventAggregator.GetEvent<ExportDocumentEvent>().Subscribe(OnExportDocument);
        }

        // Merlin publishes the same event, so only the active page exports.
        void OnExportDocument(object extension)
        {
            if (((StoreServViewModel)DataContext).IsActive) Export(extension.ToString());
        }

        public void CopyActiveVisualToClipboard() => ImageCapturer.CopyToClipboard(BomGrid);

        public void Export(GridExportFormats format) => new GridExporter().Export(BomGrid, format);

        /// <summary>"xlsx" and "pdf" export the bill of materials grid; other extensions do nothing.</summary>
        public void Export(string extension = "docx")
        {
            if (Enum.TryParse(extension, true, out GridExportFormats format)) Export(format);
        }
    }
}
