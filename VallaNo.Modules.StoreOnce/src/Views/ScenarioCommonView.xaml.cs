/*
 * Shared code-behind of the job-based wizards: it loads the XAML, binds the injected view model,
 * places the injected scheme editor in SchemeEditorHost, and gives the JobName control an adapter
 * that forwards its property-binding changes to the view model's OnPropertyBindingChanged. The
 * three subclasses add only constructors, so they reuse this layout and differ only in the view
 * model that the container injects.
 */
using System.Windows;
using System.Windows.Controls;
using VallaNo.Modules.StoreOnce.ViewModels;
using VallaNo.Windows.Data;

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
            JobName.PropertyBinding = new PropertyBinding(viewModel);
        }

        /// <summary>Hands the text typed in the job name on to the view model, which suggests a data type from it.</summary>
        private sealed class PropertyBinding : IPropertyBinding
        {
            /// <summary>
            /// Held as the base InteractionViewModel type, so the adapter serves any wizard view
            /// model.
            /// </summary>
            private readonly InteractionViewModel _Model;

            public PropertyBinding(InteractionViewModel model) { _Model = model; }

            public void OnPropertyBindingChanged(FrameworkElement source, string property, object oldValue, object newValue)
                => _Model.OnPropertyBindingChanged(source, property, oldValue, newValue);
        }
    }

    public class AdvancedScenarioView : ScenarioCommonView
    {
        /// <summary>
        /// Takes the shared view model type itself rather than a derived one.
        /// </summary>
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
