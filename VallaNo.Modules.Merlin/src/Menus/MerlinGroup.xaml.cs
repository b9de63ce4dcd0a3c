/*
 * Merlin's menu group view, bound to the module's shared MerlinViewModel, with
 * DefaultNavigationPath giving the DefaultView type's full name as the target to open.
 */
using System.Windows.Controls;
using VallaNo.Infrastructure;
using VallaNo.Modules.Merlin.ViewModels;
using VallaNo.Modules.Merlin.Views;

namespace VallaNo.Modules.Merlin.Menus
{
    /// <summary>
    /// Interaction logic for MerlinGroup.xaml
    /// </summary>
    public partial class MerlinGroup : UserControl, IOutlookBarGroup
    {
        public MerlinGroup(MerlinViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        public string DefaultNavigationPath => typeof(DefaultView).FullName;
    }
}
