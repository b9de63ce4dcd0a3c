using System.Windows.Controls;

namespace VallaNo.Modules.StoreServ.Views
{
    /// <summary>
    /// Interaction logic for InfosightWizardView.xaml
    /// </summary>
    public partial class InfosightWizardView : UserControl
    {
        public InfosightWizardView()
        {
            InitializeComponent();
        }
    }
}
