/*
 * User control code-behind that only loads its XAML-declared content when constructed.
 */
using System.Windows.Controls;

namespace VallaNo.Modules.Nimble.Views.Dialogs
{
    public partial class InfosightWizardView : UserControl
    {
        public InfosightWizardView()
        {
            InitializeComponent();
        }
    }
}
