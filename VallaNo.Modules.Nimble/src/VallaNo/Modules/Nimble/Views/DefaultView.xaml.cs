using System;
using System.Windows.Controls;
using VallaNo.Infrastructure.Services;
using VallaNo.Modules.Nimble.Events;
using VallaNo.Modules.Nimble.ViewModels;

namespace VallaNo.Modules.Nimble.Views
{
    /// <summary>
    /// The Nimble page: the main view model, with the bill of materials, performance and cache
    /// panels on the view models that share it.
    /// </summary>
    public partial class DefaultView : UserControl
    {
        public DefaultView(NimbleViewModel viewModel, BillOfMaterialsViewModel bom, PerformanceGaugesViewModel performance, CacheSummaryViewModel cache)
        {
            InitializeComponent();
            DataContext = viewModel;
            BomPanel.DataContext = bom;
            PerformancePanel.DataContext = performance;
            CachePanel.DataContext = cache;
            viewModel.EventAggregator.GetEvent<ExportGridEvent>().Subscribe(OnExportGrid);
        }

        // The payload names the format ("xlsx"); the grid goes out through the save dialog.
        void OnExportGrid(string format)
        {
            if (Enum.TryParse(format, true, out GridExportFormats f)) new GridExporter().Export(BomGrid, f);
        }
    }
}
