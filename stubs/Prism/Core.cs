// Stand-in for the Prism library (Prism.Core part: IActiveAware, BindableBase, view model location,
// logging, event aggregator), written for this project.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Prism
{
    /// <summary>Something a region or a composite command can switch on and off.</summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }
}

namespace Prism.Mvvm
{
    [Serializable]
    public abstract class BindableBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }

    /// <summary>
    /// Finds a view's view model: a registered mapping first, else the convention
    /// X.Views.Name[View] -> X.ViewModels.NameViewModel in the view's assembly; built by the factory.
    /// </summary>
    public static class ViewModelLocationProvider
    {
        static readonly Dictionary<string, Type> _map = new Dictionary<string, Type>();
        static Func<Type, object> _factory = Activator.CreateInstance;

        public static void SetDefaultViewModelFactory(Func<Type, object> factory) => _factory = factory;

        public static void Register(string viewTypeName, Type viewModelType) => _map[viewTypeName] = viewModelType;

        public static void Register<TView, TViewModel>() => Register(typeof(TView).ToString(), typeof(TViewModel));

        /// <summary>The view model for the view type, or null when none is mapped or found.</summary>
        public static object GetViewModel(Type viewType)
        {
            if (!_map.TryGetValue(viewType.ToString(), out var vmType))
            {
                var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
                name += name.EndsWith("View") ? "Model" : "ViewModel";
                vmType = Type.GetType(name + ", " + viewType.Assembly.FullName);
            }
            return vmType == null ? null : _factory(vmType);
        }
    }
}

namespace Prism.Logging
{
    public enum Category { Debug, Exception, Info, Warn }

    public enum Priority { None, High, Medium, Low }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }
}

namespace Prism.Events
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>Hands out one event instance per event type.</summary>
    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        // The context of the thread that built the aggregator (the UI thread in the program).
        readonly SynchronizationContext _context = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var e))
                    _events[typeof(TEventType)] = e = new TEventType { Context = _context };
                return (TEventType)e;
            }
        }
    }

    /// <summary>
    /// Keeps the subscribers of one event. By default a subscriber's target is held weakly, as in
    /// Prism, so a collected subscriber drops out.
    /// </summary>
    public abstract class EventBase
    {
        readonly List<Subscription> _subscriptions = new List<Subscription>();
        internal SynchronizationContext Context;

        sealed class Subscription
        {
            public Delegate Strong; public WeakReference Target; public MethodInfo Method;
            public ThreadOption Thread;
            public Delegate Get(Type type) => Strong ?? (Target.Target is object t ? Method.CreateDelegate(type, t) : null);
        }

        protected void InternalSubscribe(Delegate action, ThreadOption thread, bool keepAlive)
        {
            var s = new Subscription { Thread = thread };
            if (keepAlive || action.Target == null) s.Strong = action;
            else { s.Target = new WeakReference(action.Target); s.Method = action.Method; }
            lock (_subscriptions) _subscriptions.Add(s);
        }

        protected void InternalPublish(Type delegateType, Action<Delegate> invoke)
        {
            var live = new List<(Subscription, Delegate)>();
            lock (_subscriptions)
                foreach (var s in _subscriptions.ToList())
                    if (s.Get(delegateType) is Delegate d) live.Add((s, d)); else _subscriptions.Remove(s);
            // With ThreadOption.UIThread, this stub calls the subscriber directly when the
            // publisher is already on the captured context, or when no context was captured. Prism
            // always posts to the captured context, and it throws on a UIThread subscription when
            // the aggregator was built without a context.
            foreach (var (s, d) in live)
            {
                if (s.Thread == ThreadOption.BackgroundThread) ThreadPool.QueueUserWorkItem(_ => invoke(d));
                else if (s.Thread == ThreadOption.UIThread && Context != null && Context != SynchronizationContext.Current) Context.Post(_ => invoke(d), null);
                else invoke(d);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        /// <summary>
        /// Subscribe returns nothing in this stub, so a subscriber gets no token to unsubscribe
        /// with. Prism's Subscribe returns a SubscriptionToken.
        /// </summary>
        public virtual void Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)
            => InternalSubscribe(action, threadOption, keepSubscriberReferenceAlive);

        public virtual void Publish() => InternalPublish(typeof(Action), d => ((Action)d)());
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public virtual void Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)
            => InternalSubscribe(action, threadOption, keepSubscriberReferenceAlive);

        public virtual void Publish(TPayload payload) => InternalPublish(typeof(Action<TPayload>), d => ((Action<TPayload>)d)(payload));
    }
}
