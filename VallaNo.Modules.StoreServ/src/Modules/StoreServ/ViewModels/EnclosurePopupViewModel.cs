/*
 * Shows the enclosure choices for one storage array in a dialog and returns the chosen SFF and LFF
 * enclosure counts when confirmed. OnDialogOpened takes the array from the dialog parameters,
 * computes the enclosure limit and then builds one EnclosureItem per enclosure specification of
 * that array. TotalEnclosures is kept as the sum of all item counts by a ListChanged handler
 * attached whenever Enclosures is assigned. At design time, sample items fill the list instead.
 */
using VallaNo.Modules.StoreServ.Models;
using VallaNo.StoreServ;
using Prism.Services.Dialogs;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Prism.Events;
using VallaNo.Infrastructure;
using VallaNo.StoreServ.Data;

namespace VallaNo.Modules.StoreServ.ViewModels
{
    public class EnclosurePopupViewModel : DialogViewModelBase
    {
        BindingList<EnclosureItem> _enclosures;
        string _maxSupported;
        int _maxEnclosures;
        int _totalEnclosures;
        StorageArray selectedArray;

        public BindingList<EnclosureItem> Enclosures
        {
            get { return _enclosures; }
            // The callback subscribes OnEnclosuresChanged on the newly assigned list, so a list
            // must be assigned before items are added for those additions to update
            // TotalEnclosures.
            set { SetProperty(ref _enclosures, value, () => { _enclosures.ListChanged += OnEnclosuresChanged; }); }
        }

        public string MaxSupported
        {
            get { return _maxSupported; }
            set { SetProperty(ref _maxSupported, value); }
        }

        public int MaxEnclosures
        {
            get { return _maxEnclosures; }
            set { SetProperty(ref _maxEnclosures, value); }
        }

        public int TotalEnclosures
        {
            get { return _totalEnclosures; }
            set { SetProperty(ref _totalEnclosures, value); }
        }

        public StorageArray SelectedArray
        {
            get { return selectedArray; }
            set { SetProperty(ref selectedArray, value); }
        }

        public EnclosurePopupViewModel()
        {
            if (IsInDesignMode)
            {
                AddSampleData();
            }
        }

        #region Overrides of DialogViewModelBase


        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // The caller must pass a StorageArray under the key "SelectedArray"; the next line
            // dereferences it without a null check.
            SelectedArray = parameters.GetValue<StorageArray>(nameof(SelectedArray));

            // Node pairs count toward the limit only when the model has its own drive bays; for
            // example, 9 enclosures, 24 bays and 2 node pairs give 11, while 0 bays give 9.
            MaxEnclosures = SelectedArray.Specifications.MaxEnclosures + (SelectedArray.Specifications.DriveBays > 0 ? SelectedArray.NodePairs : 0);

            MaxSupported = string.Format("{0} supports up to {1} drive enclosures.", SelectedArray.Model, MaxEnclosures);

            // Must run after MaxEnclosures is set, because every item copies it as its
            // MaxSupported.
            SetupEnclosureSelection();
        }

        #endregion

        private void AddSampleData()
        {
            MaxSupported = string.Format("The DRARORO 3PAR StoreServ {0} supports up to {1} added drive enclosures.", "8200", 9);

            // These items are added by the initializer before the list is assigned and subscribed,
            // so they raise no ListChanged through OnEnclosuresChanged and TotalEnclosures keeps
            // its default.
            Enclosures = new BindingList<EnclosureItem>
            {
                new EnclosureItem {PartNumber = "QR490A", Name = "HP M6710 2.5 inch 2U SAS Drive Enclosure", Title = "HP M6710", SubTitle = "Drive Enclosure", Image = "pack://application:,,,/VallaNo.Modules.StoreServ;component/Images/Enclosures/headers/H6Z26A.png", Count = 1, MinSupported = 1, MaxSupported = 20},
                new EnclosureItem {PartNumber = "QR491A", Name = "HP M6720 3.5 inch 4U SAS Drive Enclosure", Image = "pack://application:,,,/VallaNo.Modules.StoreServ;component/Images/Enclosures/headers/H6Z27A.png", Count = 1, Title = "HP M6720", SubTitle = "Drive Enclosure", MinSupported = 1, MaxSupported = 20},
            };
        }

        protected override void ConfirmDialogCommandExecute()
        {
            // Takes the count of the first item whose Name contains "SFF", skipping null names; if
            // nothing matches, the count is 0. The LFF line works the same way.
            var sff = Enclosures.Where(x => x.Name!=null? x.Name.Contains("SFF"): false).FirstOrDefault()?.Count ?? 0;
            var lff = Enclosures.Where(x => x.Name != null ? x.Name.Contains("LFF") : false).FirstOrDefault()?.Count ?? 0;

            var parameters = new DialogParameters
            {
                { "SFF", sff },
                { "LFF", lff },
            };

            // The OK result carries the two counts under the keys "SFF" and "LFF".
            RaiseRequestClose(new DialogResult(ButtonResult.OK, parameters));
        }

        void SetupEnclosureSelection()
        {
            // The new list is assigned before the loop, so each Add raises ListChanged and
            // TotalEnclosures is recomputed as items arrive.
            Enclosures = new BindingList<EnclosureItem>();

            if (SelectedArray?.Specifications != null)
            {
                foreach (StorageEnclosureSpecifications item in SelectedArray.Specifications.Enclosures)
                {
                    var req = SelectedArray.GetRequiredEnclosures(item.DriveFormFactor, 2);
                    // Any form factor other than "LFF" takes its starting count from
                    // EnclosuresSFF.
                    var selected = item.DriveFormFactor == "LFF" ? SelectedArray.EnclosuresLFF : SelectedArray.EnclosuresSFF;
                    // An item is enabled only if some disk group has drives of the same form
                    // factor; groups with null Specifications never match.
                    var enabled = item.DriveFormFactor == "LFF" ? SelectedArray.DiskGroups.Any(x => x.DriveCount > 0 && x.Specifications?.FormFactor == "LFF") : SelectedArray.DiskGroups.Any(x => x.DriveCount > 0 && x.Specifications?.FormFactor == "SFF");

                    Enclosures.Add(new EnclosureItem
                    {
                        PartNumber = item.PartNumber,
                        Name = item.Description,
                        Image = $"pack://application:,,,/VallaNo.Modules.StoreServ;component/Images/Enclosures/headers/{item.PartNumber}.png",
                        Count = selected,
                        MinSupported = req,
                        MaxSupported = MaxEnclosures,
                        Title = item.DriveFormFactor + " Enclosure",
                        SubTitle = string.Format("{0}U - {1} Bays", item.RackU, item.DriveBays),
                        IsEnabled = enabled
                    });
                }
            }
        }

        void OnEnclosuresChanged(object sender, ListChangedEventArgs e)
        {
            // The sum is taken over the whole list on every list change, so it always reflects the
            // current counts.
            TotalEnclosures = Enclosures.Sum(x => x.Count);
        }
    }
}
