/*
 * Outlook-bar group control that takes its view model as a constructor argument and uses it as its
 * data context. It reports DefaultView's full type name as its default navigation path.
 */
using VallaNo.Infrastructure;
using VallaNo.Modules.Nimble.Views;
using System.Windows.Controls;

namespace VallaNo.Modules.Nimble.Menus
{
    /// <summary>
    /// Interaction logic for NimbleGroup.xaml
    /// </summary>
    public partial class NimbleGroup : UserControl, IOutlookBarGroup
    {
        public NimbleGroup(NimbleGroupViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        public string DefaultNavigationPath
        {
            // The full type name, including namespace, is returned as the navigation path string.
            get { return typeof(DefaultView).FullName; }
        }
    }
}
