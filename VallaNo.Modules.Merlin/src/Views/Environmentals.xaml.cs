/*
 * Code-behind for the Environmentals user control. It only builds its XAML-defined content through
 * InitializeComponent.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace VallaNo.Modules.Merlin.Views
{
    /// <summary>
    /// Interaction logic for Environmentals.xaml
    /// </summary>
    public partial class Environmentals : UserControl
    {
        public Environmentals()
        {
            InitializeComponent();
        }
    }
}
