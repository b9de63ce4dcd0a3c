/*
 * Code-behind whose only work is loading the control's XAML layout on construction.
 */
using System.Windows.Controls;

namespace VallaNo.Modules.Nimble.Views.Dialogs
{
    public partial class InputDynamicSKUView : UserControl
    {
        public InputDynamicSKUView()
        {
            InitializeComponent();
        }
    }
}
