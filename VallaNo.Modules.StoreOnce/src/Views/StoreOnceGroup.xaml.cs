/*
 * Outlook bar group that loads its XAML and gives DefaultView's full type name as its default
 * navigation path.
 */
using System.Windows.Controls;
using VallaNo.Infrastructure;

namespace VallaNo.Modules.StoreOnce.Views
{
    public partial class StoreOnceGroup : UserControl, IOutlookBarGroup
    {
        public StoreOnceGroup()
        {
            InitializeComponent();
        }

        public string DefaultNavigationPath => typeof(DefaultView).FullName;
    }
}
