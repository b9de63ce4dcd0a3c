/*
 * Window that creates and owns its replication designer view model, pointing its close,
 * auto-layout and zoom-reset commands at the window and its Diagram. Show(scenario) makes the main
 * window its owner, hands the scenario over in a notification and opens the window without
 * blocking.
 */
using System.Windows;
using VallaNo.Modules.StoreOnce.Notifications;
using VallaNo.Modules.StoreOnce.ViewModels;
using VallaNo.StoreOnce.Data;

namespace VallaNo.Modules.StoreOnce.Views
{
    public partial class ReplicationDesignerWindow : Window
    {
        private readonly ReplicationDesignerViewModel _Model = new ReplicationDesignerViewModel();

        public ReplicationDesignerWindow()
        {
            InitializeComponent();
            DataContext = _Model;
            _Model.CloseCommand.Action = context => Close();
            _Model.AutoLayoutCommand.Action = context => Diagram.DoAutoLayout();
            _Model.AutoZoomCommand.Action = context => _Model.Zoom = 1.0;
            _Model.FinishInteraction = Close;
        }

        /// <summary>Opens the designer on the scenario's systems and jobs; Save writes the routings back to it.</summary>
        public void Show(Scenario scenario)
        {
            Owner = Application.Current?.MainWindow;
            // The notification is set before Show, so the view model has the scenario before the
            // window appears.
            _Model.Notification = new DesignReplicationNotification { Scenario = scenario };
            Show();
        }
    }
}
