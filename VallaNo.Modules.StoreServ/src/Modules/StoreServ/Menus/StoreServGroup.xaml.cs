/*
 * Outlook bar group that binds its XAML to the injected StoreServViewModel and gives DefaultView's
 * full type name as its default navigation path.
 */
using System.Windows.Controls;
using VallaNo.Infrastructure;
using VallaNo.Modules.StoreServ.ViewModels;
using VallaNo.Modules.StoreServ.Views;

namespace VallaNo.Modules.StoreServ.Menus
{
    /// <summary>
    /// Interaction logic for StoreServGroup.xaml
    /// </summary>
    public partial class StoreServGroup : UserControl, IOutlookBarGroup
    {
        public StoreServGroup(StoreServViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// The full name keeps this page apart from other modules' views that are also named
        /// DefaultView.
        /// </summary>
        public string DefaultNavigationPath => typeof(DefaultView).FullName;
    }
}
