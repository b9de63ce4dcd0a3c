/*
 * Gives the module's page view models one base that connects Prism navigation, activation and
 * broadcasts to overridable hooks. The constructor stores the undo manager and settings service,
 * resolves the tracker by its service name, then hands the current data model to
 * OnDataModelLoaded. Activation changes reach OnIsActiveChanged before IsActiveChanged
 * subscribers, and broadcasts refresh only the properties whose attribute context matches. The
 * four display properties hold no state of their own and read and write the shared AmbientState.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GuiLabs.Undo;
using Prism;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Regions;
using VallaNo.ComponentModel;
using VallaNo.Dialogs;
using VallaNo.Infrastructure;
using VallaNo.IO;
using VallaNo.Reflection;
using VallaNo.Services;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using VallaNo.Windows.Threading;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    /// <summary>
    /// Base of the module's page view models: navigation and activation, broadcasts (properties marked
    /// BroadcastVolatile are raised again on a matching broadcast), the undo history, the global settings
    /// and the tracker, and the display settings kept in AmbientState.
    /// </summary>
    public class ViewModel : NavigationAwareViewModelBase, IActiveAware, IObjectReceiver
    {
        protected ActionManager _actionManager;
        protected IGlobalSettingService _SettingsService;
        protected IAnalytics _tracker;
        private bool _IsActive;

        /// <summary>
        /// OnDataModelLoaded is called from here, so a derived override runs before the derived
        /// constructor's body and sees only that class's field initializers.
        /// </summary>
        public ViewModel(IContainerExtension unityContainer, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger, IDialogService dialogService, IMessageBoxService messageBoxService, ActionManager actionManager, IGlobalSettingService settingsService)
            : base(unityContainer, regionManager, eventAggregator, logger, dialogService, messageBoxService)
        {
            _actionManager = actionManager;
            _SettingsService = settingsService;
            _tracker = unityContainer.Resolve<IAnalytics>(ServiceNames.TrackerService);
            // The constructors take the repository, whose first instance has read the catalogue.
            OnDataModelLoaded(DataModel.Current);
        }

        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                // Assigning the current value does nothing, so neither the hook nor the event
                // fires twice for one activation.
                if (value != _IsActive)
                {
                    var wasActive = _IsActive;
                    _IsActive = value;
                    // The hook runs before the event, so derived classes have updated before
                    // outside subscribers hear of the change.
                    OnIsActiveChanged(wasActive, value);
                    IsActiveChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        protected virtual void OnIsActiveChanged(bool wasActive, bool active) { }

        protected virtual void OnDataModelLoaded(DataModel model) { }

        /// <summary>A project named by the navigation's Open parameter (see NavParameterNames) is opened by the active page's Open command.</summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Only a non-empty string parameter opens a file; a missing parameter or a value of
            // another type is ignored.
            if (navigationContext.Parameters[NavParameterNames.Open] is string file && !string.IsNullOrEmpty(file))
                VallaNo.Infrastructure.Commands.OpenCommand.Execute(file);
        }

        public virtual void OnObjectReceived(string context, object data)
        {
            // A property whose attribute context is BroadcastService.All is raised on every
            // broadcast; one marked with context "X" is raised only when the broadcast context is
            // "X".
            foreach (var prop in ReflectionUtility.GetPropertiesWithAttribute<BroadcastVolatileAttribute>(GetType())
                .Where(p => p.GetCustomAttribute<BroadcastVolatileAttribute>().Context == context || p.GetCustomAttribute<BroadcastVolatileAttribute>().Context == "BroadcastService.All"))
            {
                RaisePropertyChanged(prop.Name);
            }
        }

        /// <summary>Runs the action on the UI thread after the delay.</summary>
        protected void DelayInvoke(int milliseconds, Action action)
        {
            // The caller returns at once; the delay and the continuation run off the UI thread,
            // and only the action itself is marshalled back.
            Task.Delay(milliseconds).ContinueWith(t => UIDispatcher.Invoke(action));
        }

        /// <summary>
        /// These setters write the shared AmbientState and raise PropertyChanged on this instance
        /// only, even when the value is unchanged; this setter notifies no other instance.
        /// </summary>
        public NumBase NumericBase
        {
            get { return AmbientState.Instance.SizingNumericBase; }
            set { AmbientState.Instance.SizingNumericBase = value; RaisePropertyChanged(nameof(NumericBase)); }
        }

        public UnitSystem UnitSystem
        {
            get { return AmbientState.Instance.UnitSystem; }
            set { AmbientState.Instance.UnitSystem = value; RaisePropertyChanged(nameof(UnitSystem)); }
        }

        public PowerStandards PowerStandard
        {
            get { return AmbientState.Instance.PowerStandard; }
            set { AmbientState.Instance.PowerStandard = value; RaisePropertyChanged(nameof(PowerStandard)); }
        }

        public string Language
        {
            get { return AmbientState.Instance.UILanguage; }
            set { AmbientState.Instance.UILanguage = value; RaisePropertyChanged(nameof(Language)); }
        }
    }
}
