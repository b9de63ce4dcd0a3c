using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Services.Dialogs;
using Prism.Regions;

namespace VallaNo.Infrastructure
{
    /// <summary>
    /// Navigation-aware ViewModel base class that extends PropertyChangeNotification.
    /// </summary>
    /// <remarks>
    /// This <see cref="IRegionManagerAware"/> implementation defines the necessary plumbing so we can implement
    /// a ViewModel that relies on using the MVVM navigation pattern.
    /// <para/>
    /// The two interfaces that ViewModels participate in the MVVM navigation pattern are <see cref="IConfirmNavigationRequest"/>
    /// and <see cref="INavigationAware"/>, which our base view model simply defines as <c>virtual</c> as default behavior. Override the methods as you need.
    /// </remarks>
    public class NavigationAwareViewModelBase : ViewModelBase, IConfirmNavigationRequest, INavigationAware
    {
        #region Constructors

        /// <summary>
        /// The constructors only forward to ViewModelBase. Each overload adds one more service, so
        /// services left out stay as ViewModelBase leaves them.
        /// </summary>
        protected NavigationAwareViewModelBase() { }
        protected NavigationAwareViewModelBase(IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger)
            : base(regionManager, eventAggregator, logger) { }

        protected NavigationAwareViewModelBase(IContainerExtension containerExtension, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger)
            : base(containerExtension, regionManager, eventAggregator, logger) { }

        /// <summary>
        /// Dialogs.IDialogService is a different type from Prism's IDialogService. The last
        /// overload takes both.
        /// </summary>
        protected NavigationAwareViewModelBase(IContainerExtension containerExtension, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger, Dialogs.IDialogService dialogService)
            : base(containerExtension, regionManager, eventAggregator, logger, dialogService) { }

        protected NavigationAwareViewModelBase(IContainerExtension containerExtension, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger, Dialogs.IDialogService dialogService, Infrastructure.IMessageBoxService messageboxService)
            : base(containerExtension, regionManager, eventAggregator, logger, dialogService, messageboxService) { }

        protected NavigationAwareViewModelBase(IContainerExtension containerExtension, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger, Dialogs.IDialogService dialogService, Infrastructure.IMessageBoxService messageboxService, IDialogService prismDialogService)
            : base(containerExtension, regionManager, eventAggregator, logger, dialogService, messageboxService, prismDialogService) { }


        #endregion

        #region ViewModelBase Members

        /// <summary>
        /// Navigation to this target is confirmed by calling the continuationCallback. This sample implementation always allows navigation.
        /// </summary>
        /// <param name="navigationContext">Context object that indicates navigation characteristics of interest.</param>
        /// <param name="continuationCallback">Callback to call to allow or cancel navigation.</param>
        public virtual void ConfirmNavigationRequest(NavigationContext navigationContext, System.Action<bool> continuationCallback)
        {
            // Calling the callback with true lets navigation go ahead, and false cancels it. An
            // override that never calls it leaves the navigation request waiting.
            continuationCallback.Invoke(true);
        }

        /// <summary>
        /// Overriding this method allows target instances to indicate whether or not they implement the navigation logic for a navigation request. If the conditions for this instance are met then the method should return true.
        /// </summary>
        /// <param name="navigationContext">Context object that indicates navigation characteristics of interest.</param>
        /// <returns></returns>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse an existing instance in the region for every
            // request to this type instead of creating a new one.
            return true;
        }

        /// <summary>
        /// This method specifies the action to execute when INavigationAware events occur.
        /// </summary>
        /// <param name="navigationContext">Context object that indicates navigation characteristics of interest.</param>
        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        /// <summary>
        /// This method specifies the action to execute when INavigationAware events occur.
        /// </summary>
        /// <param name="navigationContext">Context object that indicates navigation characteristics of interest.</param>
        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {

        }

        #endregion
    }
}
