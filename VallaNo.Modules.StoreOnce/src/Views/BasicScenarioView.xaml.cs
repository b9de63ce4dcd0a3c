/*
 * Loads its XAML, binds the injected view model and puts the injected scheme editor in
 * SchemeEditorHost; the editor keeps the data context it set for itself.
 */
using System.Windows.Controls;
using VallaNo.Modules.StoreOnce.ViewModels;

namespace VallaNo.Modules.StoreOnce.Views
{
    public partial class BasicScenarioView : UserControl
    {
        public BasicScenarioView(BasicScenarioViewModel viewModel, BackupSchemeEditorView schemeEditor)
        {
            InitializeComponent();
            DataContext = viewModel;
            SchemeEditorHost.Content = schemeEditor;
        }
    }
}
