using System.Windows.Controls;

namespace VallaNo.Modules.StoreServ.Views
{
    /// <summary>
    /// Interaction logic for EnclosurePopupView.xaml
    /// </summary>
    public partial class EnclosurePopupView : UserControl
    {
        public EnclosurePopupView()
        {
            InitializeComponent();
        }
    }
}
