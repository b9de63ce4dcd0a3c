/*
 * Base view model for WPF screens, with change-notifying properties for title, help, error and
 * busy state. It also has hooks that a navigation layer calls to activate or deactivate a screen,
 * or to ask whether it may activate. Each instance joins a static set on construction, which calls
 * Initialize once, and leaves it on Dispose. Try runs an action on the right dispatcher and turns
 * any exception into ErrorText plus a published error. VolatileViewModel listens to
 * BroadcastService and re-raises change notifications for properties marked with
 * BroadcastVolatileAttribute when a matching context is broadcast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using VallaNo.ComponentModel;
using VallaNo.Windows.Threading;

namespace VallaNo.Windows.Data
{
	public class ViewModel : Model, IViewModel, IDisposable
	{
		/// <summary>
		/// Holds a reference to each instance until Dispose is called.
		/// </summary>
		private static readonly HashSet<ViewModel> instances = new HashSet<ViewModel>();

		private bool _IsAuthenticated;
		private bool _IsBusy;
		private bool _IsDirty;
		private int _BusyRefCount;
		private DispatcherTimer delayTimer;

		private string _Title = String.Empty;
		private string _ActiveState = String.Empty;
		private string _HelpText = String.Empty;
		private object _BusyContent = FrameworkResources.Working;
		private string _ErrorText = String.Empty;

		public ViewModel()
		{
			// Initialize is virtual and runs here, inside the base constructor. An override
			// therefore executes before a derived class's constructor body and before its field
			// initializers.
			RegisterInstance(this);
		}


		public string Title
		{
			get { return _Title; }
			set
			{
				if (_Title != value)
				{
					_Title = value;
					RaisePropertyChanged("Title");
				}
			}
		}

		public string ActiveState
		{
			get { return _ActiveState; }
			set
			{
				if (_ActiveState != value)
				{
					_ActiveState = value;
					RaisePropertyChanged(() => ActiveState);
				}
			}
		}

		public string HelpText
		{
			get { return _HelpText; }
			set
			{
				if (_HelpText != value)
				{
					_HelpText = value;
					RaisePropertyChanged("HelpText");
				}
			}
		}

		public string ErrorText
		{
			get { return _ErrorText; }
			set
			{
				if (_ErrorText != value)
				{
					_ErrorText = value;
					RaisePropertyChanged("ErrorText");
					// ErrorVisibility's setter only raises the change notification. Its getter
					// derives the value from ErrorText, so the two stay in step.
					ErrorVisibility = ControlUtility.BoolToVisibility(!string.IsNullOrEmpty(ErrorText));
				}
			}
		}

		public Visibility ErrorVisibility
		{
			get { return ControlUtility.BoolToVisibility(!string.IsNullOrEmpty(ErrorText)); }
			set { RaisePropertyChanged(() => ErrorVisibility); }
		}


		public bool IsAuthenticated
		{
			get { return _IsAuthenticated; }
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
			get { return _IsDirty; }
			set
			{
				if(_IsDirty != value)
				{
					_IsDirty = value;
					RaisePropertyChanged(() => IsDirty);
					OnIsDirtyChanged(_IsDirty);
				}
			}
		}

		protected virtual void OnIsDirtyChanged(bool newState)
		{

		}

		public bool IsBusy
		{
			get { return _IsBusy; }
			set
			{
				// Each true adds one and each false removes one, clamped at zero. For example,
				// true, true, false leaves the count at 1 and IsBusy still true; a second false
				// makes it false. The event fires only when the result flips.
				_BusyRefCount += value ? 1 : -1;
				_BusyRefCount = Math.Max(0, _BusyRefCount);

				var busy = _BusyRefCount > 0;
				if(busy != _IsBusy)
				{
					_IsBusy = busy;
					RaisePropertyChanged(() => IsBusy);
				}				
			}
		}

		public object BusyContent
		{
			get { return _BusyContent; }
			set
			{
				if (_BusyContent != value)
				{
					_BusyContent = value;
					RaisePropertyChanged("BusyContent");
				}
			}
		}

		public void SetBusy(bool isBusy)
		{
			// The label here is a literal string, not the FrameworkResources.Working value used by
			// the field default and CreateActivity.
			SetBusy(isBusy, "Working...");
		}

		public void SetBusy(bool isBusy, object content)
		{
			IsBusy = isBusy;
			BusyContent = content;
		}

		protected void DelayInvoke(int milliseconds, Action handler)
		{
			// The timer is built once, so the first call fixes its interval; later calls only swap
			// the handler and start the timer. If several calls arrive before it ticks, only the
			// last handler runs.
			if (delayTimer == null)
			{
				var timespan = TimeSpan.FromMilliseconds(milliseconds);
				delayTimer = new DispatcherTimer(timespan, DispatcherPriority.Normal, OnExecuteDelayInvoke, Dispatcher);
			}
			delayTimer.Tag = handler;
			delayTimer.Start();
		}

		private void OnExecuteDelayInvoke(object sender, EventArgs e)
		{
			if (delayTimer != null)
			{
				// Stopping first makes each Start fire the handler once rather than repeatedly.
				delayTimer.Stop();
				Action action = (Action)delayTimer.Tag;
				action();
			}
		}

		public static void RegisterInstance(ViewModel model)
		{
			if (!instances.Contains(model))
			{
				instances.Add(model);
				model.Initialize();
			}
		}

		public static void UnregisterInstance(ViewModel model)
		{
			if (instances.Contains(model))
			{
				instances.Remove(model);
			}
		}

		public virtual void Initialize() { }
		public virtual void Refresh() { }

		protected void OnEvent(EventKind kind, string format, params object[] args)
		{
			Error.PublishQuietly(kind, format, args);
		}

		protected virtual void OnException(Exception error)
		{
			if (error != null)
			{
				ErrorText = error.Message;
				Error.PublishQuietly(error);
			}
		}

		protected virtual bool Try(Action action)
		{
			bool result = true;
			try
			{
				// RequiresInvoke comes from the base Model. In this branch the action runs through
				// Dispatcher.Invoke, and ErrorText is not cleared beforehand.
				if (RequiresInvoke)
				{
					Dispatcher.Invoke(action);
				}
				else
				{
					ErrorText = String.Empty;
					action();
				}
			}
			catch (Exception ex)
			{
				// The exception is not rethrown, so callers learn of the failure only from the
				// false result and from ErrorText.
				result = false;
				OnException(ex);
			}
			return result;
		}

		public void Dispose()
		{
			ViewModel.UnregisterInstance(this);
			OnDispose();
		}

		protected virtual void OnDispose() { }


		internal void OnDispatchDeactivated()
		{
			OnDeactivated();
		}

		internal void OnDispatchActivated(bool refresh)
		{
			// Runs synchronously on the UI dispatcher. The previous error is cleared before
			// OnActivated, and Refresh follows only when refresh is true.
			UIDispatcher.Invoke(() =>
			{
				ErrorText = String.Empty;

				OnActivated(refresh);
				if (refresh)
				{
					Refresh();
				}
			});
		}

		internal bool DispatchCanActivate(out object redirect)
		{
			// An out parameter must be assigned here; CanActivate then sets the real value.
			redirect = null;
			return CanActivate(out redirect);
		}

		protected virtual bool CanActivate(out object redirect)
		{
			redirect = null;
			return true;
		}

		protected virtual void OnDeactivated() { }
		protected virtual void OnActivated(bool refresh) { }

		protected virtual void DemandNetworkAvailable()
		{
			if (!IsNetworkAvailable)
			{
				throw new Exception(FrameworkResources.ERROR_NETWORK_NOT_AVAILABLE);
			}
		}

		protected ModelActivity CreateActivity()
		{
			BusyContent = FrameworkResources.Working;
			return ModelActivity.Create(this);
		}

		protected ModelActivity CreateActivity(object busyContent)
		{
			BusyContent = busyContent ?? FrameworkResources.Working;
			return ModelActivity.Create(this);
		}
	}

	[Serializable]
	public class VolatileViewModel : VallaNo.Data.Bindable, VallaNo.ComponentModel.IObjectReceiver
	{
		private List<System.Reflection.PropertyInfo> _VolatileProperties;

		public VolatileViewModel()
		{
			// Removal from BroadcastService happens only in the finalizer below.
			VallaNo.ComponentModel.BroadcastService.RegisterReceiver(this);
		}

		~VolatileViewModel()
		{
			VallaNo.ComponentModel.BroadcastService.RemoveReceiver(this);
		}

		protected List<System.Reflection.PropertyInfo> VolatileProperties
		{
			get
			{
				if (_VolatileProperties == null)
				{
					// Found once per instance by reflection on the runtime type, so properties
					// marked in derived classes are included.
					_VolatileProperties = VallaNo.Reflection.ReflectionUtility.GetPropertiesWithAttribute<VallaNo.ComponentModel.BroadcastVolatileAttribute>(this.GetType());
				}
				return _VolatileProperties;
			}
		}

		public virtual void OnObjectReceived(string context, object data)
		{
			if (VolatileProperties != null && VolatileProperties.Count > 0)
			{
				// A property matches when its attribute's Context equals the broadcast context or
				// the literal "BroadcastService.All", so a property marked with that literal
				// updates on every broadcast.
				foreach (var prop in VolatileProperties.Where(prop => prop.GetCustomAttribute<VallaNo.ComponentModel.BroadcastVolatileAttribute>().Context == context || prop.GetCustomAttribute<VallaNo.ComponentModel.BroadcastVolatileAttribute>().Context == "BroadcastService.All"))
				{
					RaisePropertyChanged(prop.Name);
				}
			}
		}
	}
}
