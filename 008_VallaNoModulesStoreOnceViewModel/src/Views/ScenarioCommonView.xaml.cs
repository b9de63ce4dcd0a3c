using System.Windows.Controls;
using VallaNo.Modules.StoreOnce.ViewModels;

namespace VallaNo.Modules.StoreOnce.Views
{
    /// <summary>The job-based wizard; each kind below takes its own view model.</summary>
    public partial class ScenarioCommonView : UserControl
    {
        public ScenarioCommonView(ScenarioCommonViewModel viewModel, BackupSchemeEditorView schemeEditor)
        {
            InitializeComponent();
            DataContext = viewModel;
            SchemeEditorHost.Content = schemeEditor;
        }
    }

    public class AdvancedScenarioView : ScenarioCommonView
    {
        public AdvancedScenarioView(ScenarioCommonViewModel viewModel, BackupSchemeEditorView schemeEditor) : base(viewModel, schemeEditor) { }
    }

    public class ImportJobsView : ScenarioCommonView
    {
        public ImportJobsView(ImportJobsViewModel viewModel, BackupSchemeEditorView schemeEditor) : base(viewModel, schemeEditor) { }
    }

    public class SimplivityWizardView : ScenarioCommonView
    {
        public SimplivityWizardView(SimplivityWizardViewModel viewModel, BackupSchemeEditorView schemeEditor) : base(viewModel, schemeEditor) { }
    }
}
