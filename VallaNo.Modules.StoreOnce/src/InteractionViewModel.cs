using System;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Logging;
using Prism.Regions;
using VallaNo.Dialogs;
using VallaNo.Infrastructure;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    /// <summary>
    /// Base of the view models shown by an interaction request: the view hands in the Notification;
    /// Confirm and Cancel ask OnConfirm/OnCancel, record the answer in the notification (when it is a
    /// confirmation) and finish the interaction. Text typed in bound controls arrives through
    /// OnPropertyBindingChanged (the view hands it on).
    /// </summary>
    public class InteractionViewModel : ViewModelBase, IInteractionRequestAware
    {
        private INotification _Notification;
        private DelegateCommand _ConfirmCommand;
        private DelegateCommand _CancelCommand;

        public InteractionViewModel() { }

        protected InteractionViewModel(IContainerExtension unityContainer, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger, IDialogService dialogService, IMessageBoxService messageboxService)
            : base(unityContainer, regionManager, eventAggregator, logger, dialogService, messageboxService)
        {
        }

        public INotification Notification
        {
            get { return _Notification; }
            set { SetProperty(ref _Notification, value, OnNotificationChanged); }
        }

        public Action FinishInteraction { get; set; }

        public DelegateCommand ConfirmCommand => _ConfirmCommand ?? (_ConfirmCommand = new DelegateCommand(() => Finish(OnConfirm(), true)));

        public DelegateCommand CancelCommand => _CancelCommand ?? (_CancelCommand = new DelegateCommand(() => Finish(OnCancel(), false)));

        protected virtual void OnNotificationChanged() { }

        /// <summary>Returns false to keep the interaction open.</summary>
        protected virtual bool OnConfirm() { return true; }

        protected virtual bool OnCancel() { return true; }

        public virtual void OnPropertyBindingChanged(FrameworkElement source, string property, object oldValue, object newValue) { }

        private void Finish(bool done, bool confirmed)
        {
            if (!done) return;
            if (Notification is IConfirmation confirmation)
                confirmation.Confirmed = confirmed;
            FinishInteraction?.Invoke();
        }
    }
}
