/*
 * Fills the shared ApplicationDatasets collection from the dialog parameters when the dialog
 * opens, and the view edits that collection in place. Confirming closes the dialog with the ratio
 * as it stands at that moment and a list of the datasets.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Services.Dialogs;
using VallaNo.Infrastructure;
using VallaNo.Modules.StoreServ.Models;

namespace VallaNo.Modules.StoreServ.ViewModels
{
    /// <summary>
    /// Edits the project's application datasets; OK returns them with the overall data reduction
    /// ratio, the capacity they hold over the capacity they need after reduction.
    /// </summary>
    public class DataReductionCalculatorViewModel : DialogViewModelBase
    {
        public ObservableCollection<ApplicationDataset> ApplicationDatasets { get; } = new ObservableCollection<ApplicationDataset>();

        public double OverallRatio
        {
            get
            {
                var required = ApplicationDatasets.Sum(x => x.CapacityRequired);
                var requested = ApplicationDatasets.Sum(x => x.Capacity);
                // For example, 200 held over 50 required gives 4. The ratio falls back to 1 when
                // nothing is required or holdings do not exceed needs, so it never drops below 1
                // and never divides by zero.
                return required > 0 && requested > required ? requested / required : 1;
            }
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            Title = "Data Reduction";
            // Cleared first so reopening the dialog replaces the datasets instead of appending to
            // them. A null parameter value leaves the collection empty.
            ApplicationDatasets.Clear();
            foreach (var ds in parameters.GetValue<List<ApplicationDataset>>("ApplicationDatasets") ?? new List<ApplicationDataset>())
                ApplicationDatasets.Add(ds);
        }

        protected override void ConfirmDialogCommandExecute()
        {
            // ToList hands back a new List, as OnDialogOpened expects, rather than the observable
            // collection itself.
            RaiseRequestClose(new DialogResult(ButtonResult.OK, new DialogParameters
            {
                { "DataReductionRatio", OverallRatio },
                { "ApplicationDatasets", ApplicationDatasets.ToList() },
            }));
        }
    }
}
