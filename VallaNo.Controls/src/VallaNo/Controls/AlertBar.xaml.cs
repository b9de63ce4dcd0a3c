using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Controls
{
    /// <summary>
    /// Interaction logic for AlertBar.xaml
    /// </summary>
    public partial class AlertBar : UserControl
    {
        /// <summary>
        /// Empty alert bar; its look comes from the XAML.
        /// </summary>
        public AlertBar()
        {
            InitializeComponent();
        }
    }
}
