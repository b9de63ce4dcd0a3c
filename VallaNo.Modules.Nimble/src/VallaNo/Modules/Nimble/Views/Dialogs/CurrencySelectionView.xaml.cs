/*
 * Code-behind whose constructor only loads the control's XAML layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace VallaNo.Modules.Nimble.Views.Dialogs
{
    public partial class CurrencySelectionView : UserControl
    {
        public CurrencySelectionView()
        {
            InitializeComponent();
        }
    }
}
