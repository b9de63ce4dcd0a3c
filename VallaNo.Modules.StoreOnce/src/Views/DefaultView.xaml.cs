using System.Windows.Controls;
using System.Windows.Input;
using Prism.Ioc;
using VallaNo.Infrastructure;
using VallaNo.Infrastructure.Helpers;
using VallaNo.Infrastructure.Interfaces;
using VallaNo.Infrastructure.Services;
using VallaNo.Modules.StoreOnce.ViewModels;

namespace VallaNo.Modules.StoreOnce.Views
{
    /// <summary>
    /// The main page. It opens the wizards and the system dialog that its view model's interaction
    /// requests ask for, and serves as the view model's access to the visuals (copy, export).
    /// </summary>
    public partial class DefaultView : UserControl, IVisualAccessService
    {
        public DefaultView(ScenarioViewModel viewModel, IContainerExtension container)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.VisualAccessService = this;
            viewModel.NewBasicScenarioRequest.Raised += (s, e) => InteractionWindow.Show(container, nameof(BasicScenarioView), e);
            viewModel.NewAdvancedScenarioRequest.Raised += (s, e) => InteractionWindow.Show(container, nameof(AdvancedScenarioView), e);
            viewModel.NewSimplivityScenarioRequest.Raised += (s, e) => InteractionWindow.Show(container, nameof(SimplivityWizardView), e);
            viewModel.ImportJobsRequest.Raised += (s, e) => InteractionWindow.Show(container, nameof(ImportJobsView), e);
            viewModel.SystemEditRequest.Raised += (s, e) => InteractionWindow.Show(container, nameof(SystemDesignerView), e);
        }

        private void OnModelDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var command = (DataContext as ScenarioViewModel)?.CreateScenarioFromModelCommand;
            if (ModelList.SelectedItem != null && command != null)
                command.Execute(ModelList.SelectedItem);
        }

        public void CopyActiveVisualToClipboard()
        {
            if (Views.SelectedContent is System.Windows.FrameworkElement visual)
                ImageCapturer.CopyToClipboard(visual);
        }

        public void Export(GridExportFormats format)
        {
            new GridExporter().Export(BomGrid, format);
        }

        /// <summary>"xlsx" and "pdf" export the bill of materials; other formats are not offered.</summary>
        public void Export(string extension = "docx")
        {
            if (extension == "pdf") Export(GridExportFormats.AdobePDF);
            else if (extension == "xlsx") Export(GridExportFormats.Excel);
        }
    }
}
