/*
 * Backs a dialog that offers the repository's dynamic SKU names and returns the chosen one. The
 * list is fetched each time the dialog opens. Confirming closes with OK and the selection under
 * "SKU"; cancelling closes with Cancel and no parameters.
 */
using VallaNo.Infrastructure;
using Nimble.Data;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;

namespace VallaNo.Modules.Nimble.ViewModels
{
    public class InputDynamicSKUViewModel : ViewModelBase, IDialogAware
    {
        private readonly NimbleRepository _repository;
        private IEnumerable<string> skuList;
        private string selectedSku;
        public IEnumerable<string> SKUList
        {
            get => skuList;
            set => SetProperty(ref skuList, value);
        }

        public string SelectedSKU
        {
            get => selectedSku;
            set => SetProperty(ref selectedSku, value, OnSelectedSKUChanged);
        }

        #region Dialog Handling code

        public event Action<IDialogResult> RequestClose;

        private DelegateCommand _confirmCommand;
        public DelegateCommand ConfirmCommand => _confirmCommand ?? (_confirmCommand = new DelegateCommand(OnConfirmCommandExecute, CanConfirmCommandExecute));
        private DelegateCommand _cancelCommand;
        /// <summary>
        /// Cancelling returns no parameters, so the caller receives no SKU.
        /// </summary>
        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(() => { RequestClose(new DialogResult(ButtonResult.Cancel)); }));

        public InputDynamicSKUViewModel(NimbleRepository repo)
        {
            _repository = repo;
        }
       
        #region Helper Methods
      
        private void OnSelectedSKUChanged()
        {
            // Re-queries the confirm command whenever the selection changes.
            ConfirmCommand.RaiseCanExecuteChanged();
        }

        private bool CanConfirmCommandExecute()
        {
            // Confirm is always enabled, so OK can return a null SKU when nothing has been chosen.
            return true;
        }

        private void OnConfirmCommandExecute()
        {
            var p = new DialogParameters
            {
                { "SKU", SelectedSKU }
            };

            RequestClose(new DialogResult(ButtonResult.OK, p));
        }
        #endregion

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {

        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Reloaded on every opening, replacing any earlier list; with no repository, SKUList
            // becomes null.
            SKUList = _repository?.GetSystemsDynamicSKU();
        }

        #endregion // Dialog Handling code
    }
}
