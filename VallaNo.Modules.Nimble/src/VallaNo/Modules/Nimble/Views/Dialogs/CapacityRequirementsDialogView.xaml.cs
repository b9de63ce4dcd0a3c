/*
 * Code-behind of a WPF user control; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace VallaNo.Modules.Nimble.Views.Dialogs
{
    public partial class CapacityRequirementsDialogView : UserControl
    {
        public CapacityRequirementsDialogView()
        {
            InitializeComponent();
        }
    }
}
