/*
 * WPF user control code-behind; construction just builds the content declared in XAML.
 */
using System.Windows.Controls;

namespace VallaNo.Modules.Nimble.Views.Dialogs
{
    public partial class CustomNetworkSetupView : UserControl
    {
        public CustomNetworkSetupView()
        {
            InitializeComponent();
        }
    }
}
