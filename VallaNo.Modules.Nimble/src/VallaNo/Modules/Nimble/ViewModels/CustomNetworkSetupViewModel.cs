/*
 * Dialog view model for assigning network cards to an array's PCIe slots. OnDialogOpened reads the
 * title and the StorageArray from the dialog parameters. Assigning StorageArray runs
 * OnStorageArrayChanged, which fills both notes, loads the Gen5 cards from the repository with an
 * Empty choice first, and builds one pSlot per slot from the array's current network slots,
 * padding with Empty. Confirming is always enabled; it closes with OK and returns the Slots list
 * under the key "Slots".
 */
using Nimble.Data;
using Nimble.Data.Model;
using VallaNo.Modules.Nimble.Models;
using VallaNo.Modules.Nimble.Properties;
using Prism.Commands;
using Prism.Logging;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using VallaNo.Infrastructure;

namespace VallaNo.Modules.Nimble.ViewModels
{
    public class CustomNetworkSetupViewModel : DialogViewModelBase
    {
        public readonly NimbleRepository _repository;
        private string _header;
        private StorageArray _storageArray;
        private IEnumerable<pSlot> _slots;
        private IEnumerable<PCI> _networkOptions;
        private string _note;
        private string _note2;

        public CustomNetworkSetupViewModel()
        {

        }

        public CustomNetworkSetupViewModel(ILoggerFacade loggerFacade, NimbleRepository repository)
        : this()
        {
            _logger = loggerFacade;
            _repository = repository;
        }

        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }

        public StorageArray StorageArray
        {
            get => _storageArray;
            // Passing OnStorageArrayChanged makes SetProperty run it only when a different array
            // is assigned, so assigning the same instance again does not rebuild the slots.
            set => SetProperty(ref _storageArray, value, OnStorageArrayChanged);
        }

        public IEnumerable<pSlot> Slots
        {
            get => _slots;
            set => SetProperty(ref _slots, value);
        }

        public IEnumerable<PCI> NetworkOptions
        {
            get => _networkOptions;
            set => SetProperty(ref _networkOptions, value);
        }

        public string Note
        {
            get => _note;
            set => SetProperty(ref _note, value);
        }

        public string Note2
        {
            get => _note2;
            set => SetProperty(ref _note2, value);
        }

        /// <summary>
        /// One shared Empty card serves both as the first entry in NetworkOptions and as the value
        /// of every padded slot, so the same reference appears in both lists.
        /// </summary>
        readonly PCI emptySlot = new PCI
        {
            Description = "Empty",
            Type = "Empty"
        };

        protected override void ConfirmDialogCommandExecute()
        {
            var validParameters = new DialogParameters
            {
                { "Slots", Slots },
            };
            RaiseRequestClose(new DialogResult(ButtonResult.OK, validParameters));
        }
        protected override bool CanConfirmDialogCommandExecute()
        {
            return true;
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            Header          = parameters.GetValue<string>("Title");
            StorageArray    = parameters.GetValue<StorageArray>("StorageArray");
        }
        
        void OnStorageArrayChanged()
        {
            if (StorageArray is object)
            {
                Note    = string.Format(UIStrings.NetworkOption_Note1, 2);
                Note2   = string.Format(UIStrings.NetworkOption_Note2, StorageArray.Controller?.PCISlots ?? 0);

                // When there is no repository or it returns no cards, NetworkOptions keeps its
                // previous value.
                var networkOptions = _repository?.GetNetworkCardsGen5().ToList();
                if (networkOptions is object && networkOptions.Any())
                {
                    networkOptions.Insert(0, emptySlot);
                    NetworkOptions = networkOptions;
                }

                var existingSlots = StorageArray.Network.Slots.ToList();
                // When the array has no existing slots, Slots is left unchanged.
                if(existingSlots is object && existingSlots.Any())
                {
                    // This pads the list toward the controller's slot count. For example, with 4
                    // PCI slots and 3 existing entries, 1 Empty is added, giving 4 slots.
                    int numEmpty = Math.Abs((StorageArray.Controller?.PCISlots ?? 0) - existingSlots.Count);
                    for (int i = 0; i < numEmpty; i++)
                    {
                        existingSlots.Add(emptySlot);
                    }

                    // Labels are 1-based, giving PCIe #1 to PCIe #4 in the example above, and each
                    // Value holds the card object itself.
                    Slots = existingSlots.Select((x, i) => new pSlot { Text = $"PCIe #{i + 1}", Value = x }).ToList();
                }
            }
        }
    }

    /// <summary>
    /// A bindable row that pairs a slot label with its card. Value is typed as object and holds
    /// either an entry from the array's Network.Slots or the shared Empty PCI.
    /// </summary>
    public class pSlot : Prism.Mvvm.BindableBase
    {
        private string _text;
        private object _value;

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public object Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }
    }
}
