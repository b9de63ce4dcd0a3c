/*
 * User control code-behind that only builds its XAML content on construction.
 */
using System.Windows.Controls;

namespace VallaNo.Modules.StoreOnce.Views
{
    public partial class ConfigurationStep : UserControl
    {
        public ConfigurationStep()
        {
            InitializeComponent();
        }
    }
}
