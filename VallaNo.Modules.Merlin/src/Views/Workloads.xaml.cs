/*
 * Code-behind for a workloads grid that exposes SelectedWorkload and ExpertMode as bindable
 * dependency properties and persists RadGridView settings through Telerik isolated storage. The
 * constructor runs the RadGridViewCommands static constructor before the XAML is built.
 * SaveSettings writes through the same provider that LoadGridViewSettings reads from.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using GridViewSerialization;
using VallaNo.Extensions;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Persistence.Services;
using Telerik.Windows.Persistence.Storage;

namespace VallaNo.Modules.Merlin.Views
{
    /// <summary>
    /// Interaction logic for Workloads.xaml
    /// </summary>
    public partial class Workloads : UserControl
    {

        /// <summary>
        /// Defaults to null. It is typed as object so that any workload item can be bound.
        /// </summary>
        public static readonly DependencyProperty SelectedWorkloadProperty =
            DependencyProperty.Register("SelectedWorkload", typeof(object), typeof(Workloads), new PropertyMetadata(null));

        public object SelectedWorkload
        {
            get { return GetValue(SelectedWorkloadProperty); }
            set { SetValue(SelectedWorkloadProperty, value); }
        }

        public static readonly DependencyProperty ExpertModeProperty =
            DependencyProperty.Register("ExpertMode", typeof(bool), typeof(Workloads), new PropertyMetadata(false));

        public bool ExpertMode
        {
            get { return (bool)GetValue(ExpertModeProperty); }
            set { SetValue(ExpertModeProperty, value); }
        }

        readonly IsolatedStorageProvider isoProvider = new IsolatedStorageProvider();

        public Workloads()
        {
            // Force static RadGridView constructor to run first
            // http://www.telerik.com/forums/editmodeending-called-after-viewdispose
            RuntimeHelpers.RunClassConstructor(typeof(RadGridViewCommands).TypeHandle);
            InitializeComponent();
        }

        private void LoadGridViewSettings()
        {
            try
            {
                // The custom property provider must be registered before LoadFromStorage so that
                // grid state is restored through it. Any exception, such as absent or unreadable
                // storage, is swallowed and the grids keep their XAML defaults.
                ServiceProvider.RegisterPersistenceProvider<ICustomPropertyProvider>(typeof(RadGridView), new GridViewCustomPropertyProvider());
                isoProvider.LoadFromStorage();
            }
            catch (Exception)
            {
            }
        }
        private void CommitOnDropDownClosed(object sender, EventArgs e)
        {
            // Walks up from the combo box to its owning grid. The edit is committed only when the
            // current cell is in edit mode, so the chosen value is written as soon as the
            // drop-down closes.
            var grid = (sender as Telerik.Windows.Controls.RadComboBox).FindParent<Telerik.Windows.Controls.RadGridView>();
            if (grid != null)
            {
                if (grid.CurrentCell.IsInEditMode == true)
                {
                    grid.CommitEdit();
                }
            }
        }

        private void OnRemoveCommand(object sender, RadRoutedEventArgs e)
        {
        }

        public void SaveSettings()
        {
            isoProvider.SaveToStorage();
        }
    }
}
