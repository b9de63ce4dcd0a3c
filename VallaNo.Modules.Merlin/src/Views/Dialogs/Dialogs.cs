using System.Windows.Controls;
using VallaNo.Modules.StoreServ.Views;

namespace VallaNo.Modules.Merlin.Views.Dialogs
{
    // Merlin's dialogs take the same parameters and give the same results as StoreServ's: each shows
    // StoreServ's view, which takes this dialog's view model (the module registers StoreServ's) as
    // its DataContext.

    public class CapacityWizard : ContentControl
    {
        public CapacityWizard() { Content = new CapacityWizardView(); }
    }

    public class EnclosurePopupView : ContentControl
    {
        public EnclosurePopupView() { Content = new StoreServ.Views.EnclosurePopupView(); }
    }

    public class DataReductionCalculator : ContentControl
    {
        public DataReductionCalculator() { Content = new DataReductionCalculatorView(); }
    }
}
