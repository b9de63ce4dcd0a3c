/*
 * Backs a dialog for choosing a currency from the list the repository returns. On opening, the
 * currency whose ISO symbol matches the "CurrentCurrency" parameter is preselected. Confirming
 * returns the selection under "SelectedCurrency" with OK, and cancelling closes with Cancel and no
 * parameters. The confirm command can execute only while a currency is selected.
 */
using VallaNo.Infrastructure;
using VallaNo.Services.MyPRS;
using Nimble.Data;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace VallaNo.Modules.Nimble.ViewModels
{
    public class CurrencySelectionViewModel : ViewModelBase, IDialogAware
    {
        #region Fields

        private DelegateCommand _confirmCommand;
        private DelegateCommand _cancelCommand;
        private readonly NimbleRepository _repository;

        private ObservableCollection<Currency> _currencies;
        private Currency _selectedCurrency;

        #endregion Fields

        #region Properties

        public event Action<IDialogResult> RequestClose;
        public DelegateCommand ConfirmCommand => _confirmCommand ?? (_confirmCommand = new DelegateCommand(OnConfirmCommandExecute, CanConfirmCommandExecute));
        /// <summary>
        /// Closes with Cancel and no parameters, so the caller receives no selection.
        /// </summary>
        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(() => { RequestClose(new DialogResult(ButtonResult.Cancel)); }));

        public ObservableCollection<Currency> Currencies
        {
            get
            {
                if (_currencies == null)
                {
                    // Loaded from the repository on the first read and kept in this field, so
                    // later reads return the same collection.
                    _currencies = new ObservableCollection<Currency>(_repository?.GetCurrencies());
                }

                return _currencies;
            }
        }

        public Currency SelectedCurrency
        {
            get => _selectedCurrency;
            // Each change re-queries ConfirmCommand, so a bound button's enabled state follows
            // whether a currency is selected.
            set => SetProperty(ref _selectedCurrency, value, OnSelectedCurrencyChanged);
        }

        #endregion Properties

        #region Constructors

        public CurrencySelectionViewModel()
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor, then keeps the repository that Currencies reads
        /// from.
        /// </summary>
        public CurrencySelectionViewModel(NimbleRepository repository) : this()
        {
            _repository = repository;
        }

        #endregion Constructors

        #region Helper Methods

        private void OnSelectedCurrencyChanged()
        {
            ConfirmCommand.RaiseCanExecuteChanged();
        }

        private bool CanConfirmCommandExecute()
        {
            return SelectedCurrency != null;
        }

        private void OnConfirmCommandExecute()
        {
            var p = new DialogParameters
            {
                { "SelectedCurrency", SelectedCurrency }
            };

            // The caller reads the choice under "SelectedCurrency". A button bound to this command
            // is enabled only while SelectedCurrency is non-null.
            RequestClose(new DialogResult(ButtonResult.OK, p));
        }

        #endregion Helper Methods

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
            // Reads the Currencies property, so the list is loaded here if no binding has read it
            // before the dialog opens. An unknown or missing ISO symbol
            // leaves the selection null.
            var currentCurrency = parameters.GetValue<string>("CurrentCurrency");
            SelectedCurrency = Currencies.FirstOrDefault(x => x.IsoSymbol == currentCurrency);
        }

        #endregion Dialog specific overrides
    }
}
