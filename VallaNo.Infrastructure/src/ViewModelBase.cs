/*
 * Base view model that receives Prism services through constructor overloads and holds shared UI
 * state with change notification: title, icon, error text, a counted busy flag, busy content,
 * authentication and dirty flags. Error handling, busy activities, property-change hooks and
 * backstage events are offered to subclasses as helpers. Services are stored through SetProperty,
 * so their assignment also notifies.
 */
namespace VallaNo.Infrastructure
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Reflection;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using CommonServiceLocator;
	using Prism.Events;
	using Prism.Ioc;
	using Prism.Logging;
	using Prism.Mvvm;
	using Prism.Regions;
	using VallaNo.Data;
	using VallaNo.Reflection;
	using VallaNo.Windows;
	using VallaNo.Windows.Data;
	using VallaNo.Dialogs;
	using VallaNo.Infrastructure.Resources;

	public class ViewModelBase : BindableBase, IViewModel
	{
		#region Fields

		private string _title = string.Empty;
		private string _iconSource = string.Empty;
		private string _ErrorText = string.Empty;
		private bool _IsBusy = false;
		/// <summary>
		/// The default comes from LocalResources.Working, while CreateActivity falls back to
		/// FrameworkResources.Working.
		/// </summary>
		private object _BusyContent = LocalResources.Working;
		private bool _IsAuthenticated = false;
		private bool _IsDirty = false;
		/// <summary>
		/// Counts outstanding busy requests; IsBusy is true while it is above zero.
		/// </summary>
		private int _BusyRefCount = 0;

		// Prism Modules fields
		private IContainerExtension _container;
		private IRegionManager _regionManager;
		private IEventAggregator _eventAggregator;
		private IServiceLocator _serviceLocator;
		/// <summary>
		/// This backing field is public, so writing it directly skips the notification the Logger
		/// setter raises.
		/// </summary>
		public ILoggerFacade _logger;
		private IDialogService _dialogService;
		private Prism.Services.Dialogs.IDialogService _prismDialogService;
		private IMessageBoxService _messageboxService;

		#endregion

		#region Constructors

		public ViewModelBase() { }

		// Prism Activation overloads

		protected ViewModelBase(IEventAggregator eventAggregator)
			: this()
		{
			EventAggregator = eventAggregator;
		}

		protected ViewModelBase(IEventAggregator eventAggregator, ILoggerFacade logger)
			: this()
		{
			EventAggregator = eventAggregator;
			Logger = logger;
		}

		/// <summary>
		/// Chains to the two-argument overload for the aggregator and logger, then sets the region
		/// manager.
		/// </summary>
		protected ViewModelBase(IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger)
			: this(eventAggregator, logger)
		{
			RegionManager = regionManager;
		}

		protected ViewModelBase(IContainerExtension containerExtension, IEventAggregator eventAggregator)
			: this()
		{
			Container = containerExtension;
			EventAggregator = eventAggregator;
		}

		protected ViewModelBase(IContainerExtension containerExtension, IEventAggregator eventAggregator, ILoggerFacade logger)
			: this()
		{
			Container = containerExtension;
			EventAggregator = eventAggregator;
			Logger = logger;
		}

		protected ViewModelBase(IContainerExtension containerExtension, IRegionManager regionManager, IEventAggregator eventAggregator)
			: this()
		{
			Container = containerExtension;
			RegionManager = regionManager;
			EventAggregator = eventAggregator;
		}

		protected ViewModelBase(IContainerExtension containerExtension, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger)
			: this()
		{
            Container = containerExtension;
            RegionManager = regionManager;
			EventAggregator = eventAggregator;
			Logger = logger;
		}

		protected ViewModelBase(IContainerExtension containerExtension, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger, IDialogService dialogService)
			: this()
		{
            Container = containerExtension;
            RegionManager = regionManager;
			EventAggregator = eventAggregator;
			Logger = logger;
			DialogService = dialogService;
		}

		/// <summary>
		/// This overload does not chain to this(); since the parameterless constructor is empty,
		/// the result is the same.
		/// </summary>
		protected ViewModelBase(IContainerExtension containerExtension, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger, IDialogService dialogService, IMessageBoxService messageboxService)
		{
            Container = containerExtension;
            RegionManager = regionManager;
			EventAggregator = eventAggregator;
			Logger = logger;
			DialogService = dialogService;
			MessageBoxService = messageboxService;
		}
		
		/// <summary>
		/// Chains to the six-argument overload, then adds the Prism dialog service; no constructor
		/// sets ServiceLocator, which only subclasses can assign.
		/// </summary>
		protected ViewModelBase(IContainerExtension containerExtension, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger, IDialogService dialogService, IMessageBoxService messageboxService, Prism.Services.Dialogs.IDialogService prismDialogService)
			: this(containerExtension, regionManager, eventAggregator, logger, dialogService, messageboxService)
		{
			PrismDialogService = prismDialogService;
		}
		
		#endregion

		#region Properties

		public string Title
		{
			get => _title;
			set => SetProperty(ref _title, value);
		}

		public string IconSource
		{
			get => _iconSource;
			set => SetProperty(ref _iconSource, value);
		}

		public string ErrorText
		{
			get => _ErrorText;
			set
			{
				// Null is stored as empty, so switching between null and empty raises nothing.
				var newErrorText = string.IsNullOrEmpty(value) ? string.Empty : value;
				if (_ErrorText != newErrorText)
				{
					_ErrorText = newErrorText;
					RaisePropertyChanged(nameof(ErrorText));
					// The value assigned is discarded; this only raises a change notification for
					// ErrorVisibility.
					ErrorVisibility = ControlUtility.BoolToVisibility(!string.IsNullOrEmpty(ErrorText));
				}
			}
		}

		public Visibility ErrorVisibility
		{
			// Visible exactly when ErrorText is non-empty.
			get => ControlUtility.BoolToVisibility(!string.IsNullOrEmpty(ErrorText));
			set => RaisePropertyChanged(() => ErrorVisibility);
		}

		public bool IsAuthenticated
		{
			get => _IsAuthenticated;
			set
			{
				if (value != _IsAuthenticated)
				{
					_IsAuthenticated = value;
					RaisePropertyChanged(() => IsAuthenticated);
				}
			}
		}

		public bool IsDirty
		{
			get => _IsDirty;
			set
			{
				if (_IsDirty != value)
				{
					_IsDirty = value;
					RaisePropertyChanged(() => IsDirty);
					// Runs after the notification, and only on a real change.
					OnIsDirtyChanged(_IsDirty);
				}
			}
		}

		protected virtual void OnIsDirtyChanged(bool newState) { }

		public bool IsBusy
		{
			get => _IsBusy;
			set
			{
				// Each true adds one and each false removes one, floored at zero: true, true,
				// false leaves a count of 1 and IsBusy true; one more false clears it, and further
				// falses stay at 0.
				_BusyRefCount += value ? 1 : -1;
				_BusyRefCount = Math.Max(0, _BusyRefCount);
				var busy = _BusyRefCount > 0;
				if (busy != _IsBusy)
				{
					_IsBusy = busy;
					RaisePropertyChanged(() => IsBusy);
				}
			}
		}

		public object BusyContent
		{
			get => _BusyContent;
			set
			{
				// The comparison is by reference because the field is typed object.
				if (_BusyContent != value)
				{
					_BusyContent = value;
					RaisePropertyChanged(nameof(BusyContent));
				}
			}
		}

		public void RefreshTitle()
		{
			RaisePropertyChanged(nameof(Title));
		}

		public IContainerExtension Container
		{
			get => _container;
			protected set => SetProperty(ref _container, value);
		}

		public IRegionManager RegionManager
		{
			get => _regionManager;
			protected set => SetProperty(ref _regionManager, value);
		}

		public IEventAggregator EventAggregator
		{
			get => _eventAggregator;
			protected set => SetProperty(ref _eventAggregator, value);
		}

		public IServiceLocator ServiceLocator
		{
			get => _serviceLocator;
			protected set => SetProperty(ref _serviceLocator, value);
		}

		public ILoggerFacade Logger
		{
			get => _logger;
			protected set => SetProperty(ref _logger, value);
		}

		public IDialogService DialogService
		{
			get => _dialogService;
			set => SetProperty(ref _dialogService, value);
		}

		public Prism.Services.Dialogs.IDialogService PrismDialogService
		{
			get => _prismDialogService;
			set => SetProperty(ref _prismDialogService, value);
		}

		public IMessageBoxService MessageBoxService
		{
			get => _messageboxService;
			protected set => SetProperty(ref _messageboxService, value);
		}

		/// <summary>
		/// Creates a new DependencyObject on each read.
		/// </summary>
		public bool IsInDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());

		#endregion

		#region Methods

		public void SetBusy(bool isBusy)
		{
			SetBusy(isBusy, LocalResources.Working);
		}

		public void SetBusy(bool isBusy, object content)
		{
			// The content changes even when a false only lowers the count and the view stays busy.
			IsBusy = isBusy;
			BusyContent = content;
		}

		public virtual void Initialize() { }

		public virtual void Refresh() { }

		public void HookOnPropertyChanged(INotifyPropertyChanged source, string propertyName, Action action)
		{
			// The lambda is not kept, so it cannot be removed; it runs for every matching change
			// for as long as source raises events.
			source.PropertyChanged += (s, a) =>
			{
				if (a.PropertyName == propertyName)
				{
					action.Invoke();
				}
			};
		}

		public void HookOnPropertyChanged(INotifyPropertyChanged source, Action action)
		{
			// Runs on every change, whatever property name the event carries.
			source.PropertyChanged += (s, a) =>
			{
				action.Invoke();
			};
		}

		#endregion

		#region Protected Methods

		protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
		{
			// Turns a property lambda such as () => IsBusy into a name for the string overload.
			RaisePropertyChanged(ReflectionUtility.ExtractPropertyName(property));
		}

		protected void OnEvent(EventKind kind, string format, params object[] args)
		{
			Error.PublishQuietly(kind, format, args);
		}

		/// <summary>
		/// Null is ignored; setting ErrorText also refreshes ErrorVisibility.
		/// </summary>
		protected virtual void OnException(Exception ex)
		{
			if (ex != null)
			{
				ErrorText = ex.Message;
				Error.PublishQuietly(ex);
			}
		}

		protected ModelActivity CreateActivity()
		{
			BusyContent = FrameworkResources.Working;
			return ModelActivity.Create(this);
		}

		protected ModelActivity CreateActivity(object busyContent)
		{
			// A null argument falls back to the same text as the parameterless overload.
			BusyContent = busyContent ?? FrameworkResources.Working;
			return ModelActivity.Create(this);
		}

		protected void OpenBackstageMenu(bool CanGoBack = true)
		{
			// Requires EventAggregator to be set; the open event is published before the flag that
			// says whether going back is allowed.
			EventAggregator.GetEvent<BackStageOpenEvent>().Publish(true);
			EventAggregator.GetEvent<BackStageEnabledEvent>().Publish(CanGoBack);
		}

		#endregion
	}
}
