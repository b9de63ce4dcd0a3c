/*
 * Code-behind of the welcome page; it only loads its markup.
 */
using System.Windows.Controls;

namespace VallaNo.Modules.Home.Views
{
    public partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            InitializeComponent();
        }
    }
}
