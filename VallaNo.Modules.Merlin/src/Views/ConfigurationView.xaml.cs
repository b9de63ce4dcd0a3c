using System.Windows.Controls;
using VallaNo.Controls.StoreServ;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using VallaNo.Infrastructure;
using VallaNo.StoreServ;
using Telerik.Windows.Controls;

namespace VallaNo.Modules.Merlin.Views
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : VallaNo.Infrastructure.ViewBase
    {
        /// <summary>
        /// The DataContext is inherited from the main page (MerlinViewModel).
        /// </summary>
        public ConfigurationView()
            : base()
        {
            InitializeComponent();
        }
    }
}
