/*
 * Backs a dialog that lists application datasets, totals their capacities and derives the overall
 * data reduction ratio and the savings shown to the user. The dialog opens with a dataset list and
 * an IncludeThinP flag from its parameters. Every list change, flag change or dialog opening ends
 * in Refresh, which announces all properties so the computed totals are read again and re-queries
 * the confirm command. Add and Remove commands edit the list and keep a selection, and Confirm
 * returns a copy of the list, the overall ratio and the flag with OK.
 */
using VallaNo.Infrastructure;
using VallaNo.Modules.Nimble.Models;
using VallaNo.Services.Nimble.Helpers;
using Nimble.Data;
using Nimble.Data.Model;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace VallaNo.Modules.Nimble.ViewModels
{
    public class DataReductionCalculatorViewModel : ViewModelBase, IDialogAware
    {
        private ApplicationDataset selectedDataset;
        private bool _includeThinP;

        #region Constructors

        /// <summary>
        /// Builds an empty list but creates no commands and loads no reduction ratios.
        /// </summary>
        public DataReductionCalculatorViewModel()
        {
            ApplicationDatasets = new BindingList<ApplicationDataset>();
            if (IsInDesignMode)
            {
                LoadSampleData();
            }
        }

        public DataReductionCalculatorViewModel(NimbleRepository repository)
        {
            // Goes through the property setter so the ListChanged handler is attached.
            ApplicationDatasets = new BindingList<ApplicationDataset>();
            // Keeps only ratios with a positive estimate; if Components is null, the whole chain
            // yields null and ReductionRatios stays null.
            ReductionRatios = repository.Components?.ApplicationCompressionRatios.Where(x => x.EstimatedRatio > 0).ToList();
            // Commands are created only by this constructor.
            InitializeCommands();
        }

        #endregion // Constructors

        #region Navigation Properties

        public List<ApplicationCompression> ReductionRatios { get; set; }
        private BindingList<ApplicationDataset> applicationDatasets = new BindingList<ApplicationDataset>();

        public BindingList<ApplicationDataset> ApplicationDatasets
        {
            get => applicationDatasets;
            set
            {
                // Removing before adding leaves exactly one handler on the new list, even when the
                // same list is assigned again.
                SetProperty(ref applicationDatasets, value);
                applicationDatasets.ListChanged -= OnApplicationsListChanged;
                applicationDatasets.ListChanged += OnApplicationsListChanged;
            }
        }

        public ApplicationDataset SelectedDataset
        {
            get => selectedDataset;
            set
            {
                SetProperty(ref selectedDataset, value);
                // Remove is enabled only with a selection, so the command is re-queried on each
                // change.
                RemoveItemCommand.RaiseCanExecuteChanged();
            }
        }

        #region Dialog Handling member

        public event Action<IDialogResult> RequestClose;

        #endregion Dialog Handling member

        #endregion // Navigation Properties

        #region Settings bindings

        public bool IncludeThinP
        {
            get => _includeThinP;
            set => SetProperty(ref _includeThinP, value, OnIncludeThinPChnaged);
        }

        /// <summary>
        /// Pushes the dialog-wide flag onto every dataset already in the list, then refreshes so
        /// the totals reflect it.
        /// </summary>
        private void OnIncludeThinPChnaged()
        {
            foreach (var app in ApplicationDatasets)
            {
                app.IncludeThinP = IncludeThinP;
            }

            Refresh();
        }

        #endregion

        #region Helper Properties


        private List<GenericDropDownItem> savingsLevels;
        public List<GenericDropDownItem> SavingsLevels
        {
            get
            {
                if (savingsLevels == null)
                {
                    savingsLevels = new List<GenericDropDownItem>()
                    {
                       new GenericDropDownItem{Id = 0, Text = "Recommended"},
                       new GenericDropDownItem{Id = 1, Text = "10th percentile"},
                       new GenericDropDownItem{Id = 2, Text = "20th percentile"},
                       new GenericDropDownItem{Id = 3, Text = "50th percentile"},
                       new GenericDropDownItem{Id = 4, Text = "80th percentile"},
                       new GenericDropDownItem{Id = 5, Text = "90th percentile"},
                    };
                }

                return savingsLevels;
            }
        }

        /// <summary>
        /// True only when a list exists and holds no datasets.
        /// </summary>
        public bool IsUnset => ApplicationDatasets != null && !ApplicationDatasets.Any();

        public double OverallRatio
        {
            get
            {
                var ratio = 1.0;
                // Requested capacity divided by required capacity, used only when required is
                // positive and smaller; otherwise 1. For example, 100 requested and 25 required
                // give 4.0, while 25 requested and 100 required give 1.0.
                if (RequiredCapacity > 0 && RequestedCapacity > RequiredCapacity)
                {
                    ratio = RequestedCapacity / RequiredCapacity;
                }

                return ratio;
            }
        }

        public double RequiredCapacity => ApplicationDatasets.Sum(x => x.CapacityRequired);

        /// <summary>
        /// Fraction of requested capacity saved: 100 requested and 25 required give 1 - 0.25 =
        /// 0.75. With nothing requested it is 0, which avoids a division by zero. It is negative
        /// when required exceeds requested.
        /// </summary>
        public double RequiredPercent
        {
            get
            {
                if (RequestedCapacity > 0)
                    return 1 - (RequiredCapacity / RequestedCapacity);
                return 0;
            }
        }

        /// <summary>
        /// Whole percent, truncated toward zero: 0.755 becomes 75.5, then 75.
        /// </summary>
        public double SavingsPercent => (int)(RequiredPercent * 100);

        /// <summary>
        /// The chart only has something to show once some capacity is requested.
        /// </summary>
        public bool ShowBarChart => RequestedCapacity > 0;

        public double RequestedCapacity => ApplicationDatasets.Sum(x => x.Capacity);

        #endregion // Helper Properties


        #region Event/Command Handlers

        /// <summary>
        /// Each new item takes the current IncludeThinP flag, and every list change refreshes the
        /// computed totals.
        /// </summary>
        private void OnApplicationsListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                // set the default value for a thinp
                ApplicationDatasets[e.NewIndex].IncludeThinP = IncludeThinP;
            }

            Refresh();
        }

        /// <summary>
        /// Defines the and initializes all Commands that this ViewModel uses.
        /// </summary>
        private void InitializeCommands()
        {
            // Tile Commands.
            AddItemCommand = new DelegateCommand(OnAddItemCommandExecute, CanAddItem);
            RemoveItemCommand = new DelegateCommand(OnRemoveItemCommandExecute, CanRemoveItem);

            ConfirmCommand = new DelegateCommand(OnConfirmCommandExecute, CanConfirm);
            CancelCommand = new DelegateCommand(OnCancelCommandExecute);
        }

        private void LoadSampleData()
        {
        }


        /// <summary>
        /// Runs the base refresh first, then announces a change with an empty property name. Under
        /// INotifyPropertyChanged an empty name means every property, so bindings read computed
        /// values such as RequiredCapacity and OverallRatio again.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            // Raise events - kill 'em all!!
            RaisePropertyChanged(string.Empty);

            // Force confirm command to reevaluate its preconditions.
            ConfirmCommand.RaiseCanExecuteChanged();
        }

        #endregion // Event/Command Handlers

        #region Base Class Overrides
        #region Override Implementation of IDialogService

        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            var handler = RequestClose;
            if (handler != null)
                handler(dialogResult);
        }

        #endregion // Override Implementation of IDialogService


        #endregion //  Base Class Overrides


        #region Command Methods

        private void OnConfirmCommandExecute()
        {
            ButtonResult resultAction = ButtonResult.OK;

            // prepare the result
            var resultData = new DialogParameters()
            {
                {"ApplicationDatasets", ApplicationDatasets.ToList()},
                {"DataReductionRatio", OverallRatio},
                {"IncludeThinP", IncludeThinP}
            };

            RaiseRequestClose(new DialogResult(resultAction, resultData));
        }

        private void OnCancelCommandExecute()
        {
            // Let the modal know that we want to cancel
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }
        #endregion
        #region Properties

        public DelegateCommand AddItemCommand { get; private set; }
        public DelegateCommand RemoveItemCommand { get; private set; }
        public DelegateCommand ConfirmCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public Action FinishInteraction { get; set; }
        #endregion // Properties

        #region Command Helpers

        #region Tile Commands

        private bool CanConfirm()
        {
            return true;
        }

        /// <summary>
        /// Invoked when the RemoveItemCommand is executed.
        /// </summary>
        private void OnRemoveItemCommandExecute()
        {
            // Keeps the selection at the removed item's position. Removing index 1 of three
            // selects the item that moves into index 1. Removing the last of three (index 2)
            // selects the new last item at index 1. Removing the only item leaves the selection
            // null.
            var index = ApplicationDatasets.IndexOf(SelectedDataset);
            ApplicationDatasets.Remove(SelectedDataset);

            if (index < ApplicationDatasets.Count)
            {
                SelectedDataset = ApplicationDatasets[index];
            }
            else
            {
                SelectedDataset = ApplicationDatasets.LastOrDefault();
            }
        }

        /// <summary>
        /// Determines whether the RemoveItemCommand can be executed.
        /// </summary>
        /// <returns>True if the command can be executed, otherwise False.</returns>
        private bool CanRemoveItem()
        {
            return SelectedDataset != null;
        }

        private bool CanAddItem()
        {
            return true;
        }

        private void OnAddItemCommandExecute()
        {
            // The new item is created with the current flag; the ListChanged handler then sets it
            // again and refreshes the totals.
            ApplicationDatasets.Add(new ApplicationDataset() { IncludeThinP = IncludeThinP });

        }
        #endregion // Tile Commands


        #endregion

        #region Dialog specific overrides

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // The flag is set before the list is replaced, so its change handler only touches the
            // old list and the incoming datasets keep their own IncludeThinP values.
            IncludeThinP = parameters.GetValue<bool>("IncludeThinP");
            var dataset = parameters.GetValue<List<ApplicationDataset>>("ApplicationDatasets");
            // Without a dataset list in the parameters, the existing list is kept. Assigning
            // through the property attaches the change handler to the new list.
            if (dataset != null)
            {
                ApplicationDatasets = new BindingList<ApplicationDataset>(dataset);
            }

            // Refreshes so that the totals, the ratio and the chart follow the newly set flag and
            // list.
            Refresh();
        }

        #endregion Dialog specific overrides
    }
}
