/*
 * Ribbon tab whose content is defined in XAML; the constructor only loads it.
 */
using VallaNo.Infrastructure;
using System.Windows.Controls;

namespace VallaNo.Modules.Nimble.Menus
{
    public partial class OptionsTab : RibbonTabItem
    {
        public OptionsTab()
        {
            InitializeComponent();
        }
    }
}
