using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Threading;
using System.Web;
using System.Windows;

using VallaNo.Diagnostics;
using VallaNo.Net;
using VallaNo.Reflection;

namespace VallaNo.ComponentModel {
    /// <summary>
    /// Base view model. As a DependencyObject it belongs to the dispatcher of the thread that
    /// creates it, and property change notices are delivered on that thread.
    /// </summary>
    public class Model : DependencyObject, INotifyPropertyChanged, IObjectReceiver {
        public Model() {
            // The field starts false, so this raises PropertyChanged only when the network is up,
            // and before any handler can be attached.
            IsNetworkAvailable = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            // These static events reach this instance only through a weak reference. They may
            // arrive on a background thread, which is why IsNetworkAvailable notifies through
            // RaisePropertyChanged.
            SubscribeNetworkEvents(this);
        }

        private static void SubscribeNetworkEvents(Model model)
        {
            var weakModel = new WeakReference(model);
            NetworkAvailabilityChangedEventHandler availabilityHandler = null;
            NetworkAddressChangedEventHandler addressHandler = null;
            availabilityHandler = (sender, e) =>
            {
                var target = weakModel.Target as Model;
                if (target != null)
                    target.OnNetworkAvailabilityChanged(sender, e);
                else
                    NetworkChange.NetworkAvailabilityChanged -= availabilityHandler;
            };
            addressHandler = (sender, e) =>
            {
                var target = weakModel.Target as Model;
                if (target != null)
                    target.OnNetworkAddressChanged(sender, e);
                else
                    NetworkChange.NetworkAddressChanged -= addressHandler;
            };
            NetworkChange.NetworkAvailabilityChanged += availabilityHandler;
            NetworkChange.NetworkAddressChanged += addressHandler;
        }

        private bool _NetworkAvailable;

        public bool IsNetworkAvailable
        {
            get { return _NetworkAvailable; }
            protected set
            {
                // Notifies only on an actual change.
                if (value != _NetworkAvailable)
                {
                    _NetworkAvailable = value;
                    RaisePropertyChanged("IsNetworkAvailable");
                }
            }
        }

        protected virtual void OnNetworkAddressChanged(object sender, EventArgs e) {}

        protected virtual void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            IsNetworkAvailable = e.IsAvailable;
        }

        private delegate void PropertyChangedDelegate(string propertyName);
        public event PropertyChangedEventHandler PropertyChanged;

        #region Protected

        /// <summary>
        /// Gets a value indicating whether if the current thread is on the correct dispatcher to perform activities, or whether it must
        /// be delegated to the correct thread.
        /// </summary>
        protected bool RequiresInvoke
        {
            get
            {
                // True on any thread other than the one this object's dispatcher runs on.
                return (this.Dispatcher.Thread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId);
            }
        }

        /// <summary>
        /// Invokes the specified action on the correct dispatcher. If the dispatcher is already bound to this thread, then the action 
        /// will take place before this method finishes execution.
        /// </summary>
        /// <param name="action">Action to invoke.</param>
        protected void InvokeSafe(Action action)
        {
            if (RequiresInvoke)
            {
                // Queued, not awaited: this returns before the action runs, and an exception
                // thrown by it surfaces on the dispatcher, not the caller.
                this.Dispatcher.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Invokes the specified action on the correct dispatcher. If the dispatcher is already bound to this thread, then the action 
        /// will take place before this method finishes execution.
        /// </summary>
        /// <param name="action">Action to invoke.</param>
        protected void InvokeSafe<T>(Action<T> action, T arg)
        {
            if (RequiresInvoke)
            {
                this.Dispatcher.BeginInvoke(action, arg);
            }
            else
            {
                action(arg);
            }
        }        

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="name"></param>
        protected virtual void RaisePropertyChanged(string name)
		{
			// Off the dispatcher thread the call is re-queued to itself, so handlers always run on
			// the dispatcher thread, after the change has been made.
			if (this.RequiresInvoke)
				this.Dispatcher.BeginInvoke(new PropertyChangedDelegate(this.RaisePropertyChanged), name);
			else
			{
				if( PropertyChanged != null )
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event multiple times, once for each name enumerated in the collection.
        /// </summary>
        /// <param name="names">Collection of property names to declare have changed.</param>
        protected void RaisePropertyChanged(params string[] names)
        {
            // A null array throws; an empty one raises nothing.
            if (names == null)
                throw new ArgumentNullException("propertyNames");

            foreach (var propertyName in names)
                RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            // Takes the name from an expression such as () => Title, so a renamed property keeps
            // its notice in step.
            RaisePropertyChanged(ReflectionUtility.ExtractPropertyName(property));
        }

	    /// <summary>
        /// Receives the broadcast data.
        /// </summary>
        public virtual void OnObjectReceived(String context, object data)
        {
        }

        /// <summary>
        /// Sets the property value and triggers the PropertyChanged event for the member.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="member">The property's backing field.</param>
        /// <param name="value">The property's value after the change occurred.</param>
        /// <param name="propertyName">(optional) The name of the property that changed.</param>
        /// <returns><c>True</c> if the new value was different and the backing field was changed, otherwise <c>false</c>.</returns>
        protected bool SetProperty<T>(ref T member, T value, [CallerMemberName] String propertyName = null)
        {
            // The cast selects the Action<T> overload; a bare null would be ambiguous between the
            // two onChanged overloads.
            return this.SetProperty<T>(ref member, value, (Action<T>)null, propertyName);
        }

        /// <summary>
        /// Sets the property value and triggers the PropertyChanged event for the member, as well as allowing an 
        /// additional action to take place after the change has been processed.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="member">The property's backing field.</param>
        /// <param name="value">The property's value after the change occurred.</param>
        /// <param name="onChanged">Action to execute (with the new value as its argument) when the new value was different and the backing field was changed.</param>
        /// <param name="propertyName">(optional) The name of the property that changed.</param>
        /// <returns><c>True</c> if the new value was different and the backing field was changed, otherwise <c>false</c>.</returns>
        protected bool SetProperty<T>(ref T member, T value, Action<T> onChanged, [CallerMemberName] String propertyName = null)
        {
            // Uses IEquatable<T> or Equals: setting a string to another instance holding the same
            // text returns false and raises nothing.
            if (EqualityComparer<T>.Default.Equals(member, value))
            {
                return false;
            }
            member = value;
            if (onChanged != null)
            {
                // Runs with the new value before the notice; if it throws, the field is already
                // changed and no notice is raised.
                onChanged(value);
            }
            // Called off the dispatcher thread, this returns true before handlers have run.
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Sets the property value and triggers the PropertyChanged event for the member, as well as allowing an 
        /// additional action to take place after the change has been processed.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="member">The property's backing field.</param>
        /// <param name="value">The property's value after the change occurred.</param>
        /// <param name="onChanged">Action to execute when the new value was different and the backing field was changed.</param>
        /// <param name="propertyName">(optional) The name of the property that changed.</param>
        /// <returns><c>True</c> if the new value was different and the backing field was changed, otherwise <c>false</c>.</returns>
        protected bool SetProperty<T>(ref T member, T value, Action onChanged, [CallerMemberName] String propertyName = null)
        {
            // Same rules as the Action<T> overload, with a callback that takes no argument.
            if (EqualityComparer<T>.Default.Equals(member, value))
            {
                return false;
            }
            member = value;
            if (onChanged != null)
            {
                onChanged();
            }
            RaisePropertyChanged(propertyName);
            return true;
        }
        #endregion
    }
}
