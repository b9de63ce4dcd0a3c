/*
 * Code-behind that loads its XAML content and binds it to the view model supplied through
 * constructor injection.
 */
using System.Windows.Controls;
using VallaNo.Modules.StoreOnce.ViewModels;

namespace VallaNo.Modules.StoreOnce.Views
{
    public partial class BackupSchemeEditorView : UserControl
    {
        public BackupSchemeEditorView(BackupSchemeEditorViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
