using System;
using System.Windows;
using System.Windows.Controls;
using VallaNo.Modules.StoreServ.ViewModels;

namespace VallaNo.Modules.StoreServ.Views
{
    /// <summary>
    /// Interaction logic for CapacityWizardView.xaml
    /// </summary>
    public partial class CapacityWizardView : UserControl
    {
        public CapacityWizardView()
        {
            InitializeComponent();
        }

        CapacityWizardViewModel ViewModel => DataContext as CapacityWizardViewModel;

        // A typed capacity only marks the wizard dirty; leaving the box refreshes the solutions.
        void OnCapacityLostFocus(object sender, RoutedEventArgs e) => ViewModel?.RefreshIfDirtyCommand.Execute();

        void OnMediaChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel != null && e.AddedItems.Count > 0)
                ViewModel.DriveTypePreference = (CapacityWizardViewModel.DriveTypes)Enum.Parse(typeof(CapacityWizardViewModel.DriveTypes), (string)e.AddedItems[0]);
        }
    }
}
