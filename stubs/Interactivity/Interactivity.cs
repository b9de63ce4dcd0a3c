// Stand-in for System.Windows.Interactivity, written for this project: behaviours and triggers that
// attach to an element through Interaction.Behaviors / Interaction.Triggers.
using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    /// <summary>Something attached to one element of the given type; OnAttached/OnDetaching hook it up.</summary>
    public abstract class AttachedObject : Animatable, IAttachedObject
    {
        private readonly Type type;
        internal AttachedObject(Type type) => this.type = type;

        public DependencyObject AssociatedObject { get; private set; }

        public virtual void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject) return;
            if (AssociatedObject != null || !type.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"{GetType().Name} cannot be attached to {dependencyObject?.GetType().Name}.");
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public virtual void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }
        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior : AttachedObject
    {
        internal Behavior(Type type) : base(type) { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    public abstract class TriggerAction : AttachedObject
    {
        internal TriggerAction(Type type) : base(type) { }
        /// <summary>
        /// IsEnabled is a plain property here, so it cannot be bound or styled; the library's
        /// TriggerAction declares it as a dependency property.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
        internal void CallInvoke(object parameter) { if (IsEnabled) Invoke(parameter); }
        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction() : base(typeof(T)) { }
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>Runs its Actions when it fires.</summary>
    [ContentProperty(nameof(Actions))]
    public abstract class TriggerBase : AttachedObject
    {
        internal TriggerBase() : base(typeof(DependencyObject)) { }
        public AttachableCollection<TriggerAction> Actions { get; } = new AttachableCollection<TriggerAction>();

        public override void Attach(DependencyObject dependencyObject) { base.Attach(dependencyObject); Actions.Attach(dependencyObject); }
        public override void Detach() { Actions.Detach(); base.Detach(); }

        protected void InvokeActions(object parameter) { foreach (var action in Actions) action.CallInvoke(parameter); }
    }

    /// <summary>Fires on the event named EventName of SourceObject (else of the element it is attached to).</summary>
    public class EventTrigger : TriggerBase
    {
        /// <summary>
        /// Only SourceObject chooses the source in this stub; the library's EventTrigger can also
        /// find its source element by name through SourceName, which is absent here.
        /// </summary>
        public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register(nameof(SourceObject), typeof(object), typeof(EventTrigger),
            new PropertyMetadata((d, e) => ((EventTrigger)d).OnSourceChanged(e.OldValue, e.NewValue)));
        private Delegate handler;

        public EventTrigger() { }
        public EventTrigger(string eventName) => EventName = eventName;

        public string EventName { get; set; } = "Loaded";
        public object SourceObject { get => GetValue(SourceObjectProperty); set => SetValue(SourceObjectProperty, value); }

        protected virtual string GetEventName() => EventName;
        protected virtual void OnEvent(EventArgs eventArgs) => InvokeActions(eventArgs);
        private void Fire(object sender, EventArgs e) => OnEvent(e);

        protected override void OnAttached() => Hook(null, SourceObject ?? AssociatedObject);
        protected override void OnDetaching() => Hook(SourceObject ?? AssociatedObject, null);
        private void OnSourceChanged(object oldValue, object newValue) { if (AssociatedObject != null) Hook(oldValue ?? AssociatedObject, newValue ?? AssociatedObject); }

        private void Hook(object oldSource, object newSource)
        {
            if (oldSource != null && handler != null) oldSource.GetType().GetEvent(GetEventName())?.RemoveEventHandler(oldSource, handler);
            handler = null;
            if (newSource == null) return;
            EventInfo ev = newSource.GetType().GetEvent(GetEventName()) ?? throw new ArgumentException($"{newSource.GetType().Name} has no event {GetEventName()}.");
            handler = Delegate.CreateDelegate(ev.EventHandlerType, this, typeof(EventTrigger).GetMethod(nameof(Fire), BindingFlags.NonPublic | BindingFlags.Instance));
            ev.AddEventHandler(newSource, handler);
        }
    }

    /// <summary>Items attach to the owner element while they are in the collection.</summary>
    public class AttachableCollection<T> : FreezableCollection<T> where T : DependencyObject, IAttachedObject
    {
        private DependencyObject owner;

        public AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (T item in e.OldItems) item.Detach();
                if (e.NewItems != null && owner != null) foreach (T item in e.NewItems) item.Attach(owner);
            };
        }

        internal void Attach(DependencyObject o) { owner = o; foreach (var item in this) item.Attach(o); }
        internal void Detach() { foreach (var item in this) item.Detach(); owner = null; }
        protected override Freezable CreateInstanceCore() => new AttachableCollection<T>();
    }

    /// <summary>The attached Behaviors and Triggers of an element.</summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(AttachableCollection<Behavior>), typeof(Interaction));
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached("ShadowTriggers", typeof(AttachableCollection<TriggerBase>), typeof(Interaction));

        public static AttachableCollection<Behavior> GetBehaviors(DependencyObject obj) => Get<Behavior>(obj, BehaviorsProperty);
        public static AttachableCollection<TriggerBase> GetTriggers(DependencyObject obj) => Get<TriggerBase>(obj, TriggersProperty);

        private static AttachableCollection<T> Get<T>(DependencyObject obj, DependencyProperty property) where T : DependencyObject, IAttachedObject
        {
            if (obj.GetValue(property) is AttachableCollection<T> items) return items;
            items = new AttachableCollection<T>();
            obj.SetValue(property, items);
            items.Attach(obj);
            return items;
        }
    }
}
