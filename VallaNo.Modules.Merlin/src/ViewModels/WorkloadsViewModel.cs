/*
 * Holds the storage array and disk group chosen in the workloads view, beside the MerlinViewModel
 * given at construction. The constructor subscribes to two aggregator events, and each
 * StorageArraySelectedEvent payload is written into SelectedArray, which raises PropertyChanged
 * for bindings. SelectedDiskGroup changes only through its setter.
 */
using System;
using Microsoft.Win32;
using VallaNo.Dialogs;
using VallaNo.Infrastructure;
using VallaNo.StoreServ;
using VallaNo.Modules.StoreServ;
using VallaNo.Windows.Data;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using VallaNo.Extensions;

namespace VallaNo.Modules.Merlin.ViewModels
{
    /// <summary>
    /// Tracks the storage array and disk group selected in the workloads view. SelectedArray
    /// follows StorageArraySelectedEvent.
    /// </summary>
    public class WorkloadsViewModel : ViewModelBase
    {
        /// <summary>
        /// The shared view model from the constructor, never reassigned afterwards.
        /// </summary>
        MerlinViewModel _viewModel;
        public MerlinViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public WorkloadsViewModel(IContainerExtension unityContainer, IEventAggregator eventAggregator, ILoggerFacade logger, IDialogService dialogService, MerlinViewModel viewModel)
            : base(unityContainer, eventAggregator, logger)
        {
            _viewModel = viewModel;
            // Prism's default Subscribe keeps only a weak reference, so these subscriptions do not
            // keep this view model alive.
            eventAggregator.GetEvent<StorageArrayChangedEvent>().Subscribe(OnStorageArrayChanged);
            eventAggregator.GetEvent<StorageArraySelectedEvent>().Subscribe(OnSelectedStorageArrayChanged);
        }

        /// <summary>
        /// Null until the first StorageArraySelectedEvent arrives or a caller sets SelectedArray.
        /// </summary>
        private StorageArray _selectedArray;
        public StorageArray SelectedArray
        {
            get { return _selectedArray; }
            set { SetProperty(ref _selectedArray, value); }
        }
        
        private StorageDiskGroup _SelectedDiskGroup;
        public StorageDiskGroup SelectedDiskGroup
        {
            get { return _SelectedDiskGroup; }
            // Prism calls the callback only when SetProperty sees a new value.
            set { SetProperty(ref _SelectedDiskGroup, value, () => this.OnSelectedDiskGroupChanged()); }
        }

        private void OnSelectedDiskGroupChanged()
        {}

        private void OnSelectedStorageArrayChanged(StorageArray selectedArray)
        {
            // Assigning through the property raises PropertyChanged, so bindings on SelectedArray
            // refresh.
            SelectedArray = selectedArray;
        }
        private void OnStorageArrayChanged(StorageArray storageArray)
        {
        }
    }
}
