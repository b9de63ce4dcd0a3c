/*
 * The ribbon window takes the shell view model as its data context and navigates to an outlook bar
 * group's default page when that group is chosen.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using VallaNo.Infrastructure;

namespace VallaNo.Shell
{
    public partial class ShellWindow : RadRibbonWindow
    {
        public ShellWindow(ShellViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>Choosing a group of the outlook bar shows its default page.</summary>
        void OnGroupSelected(object sender, SelectionChangedEventArgs e)
        {
            // Checking OriginalSource against sender ignores selection changes that bubble up from
            // controls inside a group.
            if (e.OriginalSource == sender && e.AddedItems.Count > 0 && e.AddedItems[0] is IOutlookBarGroup group)
                Commands.NavigateCommand.Execute(group.DefaultNavigationPath);
        }
    }
}
