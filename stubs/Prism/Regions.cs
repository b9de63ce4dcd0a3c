// Stand-in for the Prism library (Prism.Regions: region manager, regions on WPF controls, region
// behaviours, navigation by name), written for this project.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Regions
{
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    public interface IRegion
    {
        string Name { get; }
        IViewsCollection Views { get; }
        IViewsCollection ActiveViews { get; }
        IRegionManager RegionManager { get; set; }
        IRegionManager Add(object view);
        void Remove(object view);
        void Activate(object view);
        void Deactivate(object view);
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }
        void Add(IRegion region);
        bool Remove(string regionName);
        bool ContainsRegionWithName(string regionName);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters = null);
    }

    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedTo(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IConfirmNavigationRequest : INavigationAware
    {
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }

    /// <summary>Key/value pairs of a navigation; built from and written as a query string (?a=1&amp;b=2).</summary>
    public class NavigationParameters : ParametersBase
    {
        public NavigationParameters() { }
        public NavigationParameters(string query) : base(query) { }
    }

    public class NavigationContext
    {
        public NavigationContext(NavigationParameters parameters) { Parameters = parameters; }
        public NavigationParameters Parameters { get; }
    }

    /// <summary>Added to every region when the region joins a region manager.</summary>
    public abstract class RegionBehavior
    {
        public IRegion Region { get; set; }
        public void Attach() => OnAttach();
        protected abstract void OnAttach();
    }

    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);
        RegionBehavior CreateFromKey(string key);
    }

    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        readonly IContainerExtension _container;

        public RegionBehaviorFactory(IContainerExtension container) { _container = container; }

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (!_types.ContainsKey(behaviorKey)) _types.Add(behaviorKey, behaviorType);
        }

        /// <summary>
        /// A key that was never added throws KeyNotFoundException from the dictionary in this stub,
        /// where Prism throws ArgumentException.
        /// </summary>
        public RegionBehavior CreateFromKey(string key) => (RegionBehavior)_container.Resolve(_types[key]);
        public IEnumerator<string> GetEnumerator() => _types.Keys.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    class ViewsCollection : ObservableCollection<object>, IViewsCollection { }

    /// <summary>
    /// Holds views and the active ones. A single-active region (content control, selector) keeps one
    /// active view; an all-active one (items control) activates each view it gets. Views and view
    /// models that are IActiveAware learn when they become active or inactive.
    /// </summary>
    public class Region : IRegion
    {
        readonly ViewsCollection _views = new ViewsCollection(), _active = new ViewsCollection();

        public Region(string name) { Name = name; }

        public string Name { get; }
        public IViewsCollection Views => _views;
        public IViewsCollection ActiveViews => _active;
        public IRegionManager RegionManager { get; set; }
        internal bool SingleActive, AllActive;

        public IRegionManager Add(object view)
        {
            if (_views.Contains(view)) throw new InvalidOperationException("The view is already in region " + Name + ".");
            _views.Add(view);
            if (AllActive) Activate(view);
            return RegionManager;
        }

        public void Remove(object view)
        {
            // A view that is not in the region is ignored here by both Remove and Deactivate.
            // Prism's Region throws ArgumentException for such a view.
            Deactivate(view);
            _views.Remove(view);
        }

        public void Activate(object view)
        {
            if (_active.Contains(view)) return;
            if (!_views.Contains(view)) throw new ArgumentException("The view is not in region " + Name + ".");
            if (SingleActive) foreach (var other in _active.ToList()) Deactivate(other);
            _active.Add(view);
            foreach (var a in Prism.Regions.RegionManager.Parts<IActiveAware>(view)) a.IsActive = true;
        }

        public void Deactivate(object view)
        {
            if (!_active.Remove(view)) return;
            foreach (var a in Prism.Regions.RegionManager.Parts<IActiveAware>(view)) a.IsActive = false;
        }
    }

    public class RegionManager : IRegionManager
    {
        readonly IContainerExtension _container;
        readonly IRegionBehaviorFactory _behaviors;
        readonly List<KeyValuePair<string, Type>> _registeredViews = new List<KeyValuePair<string, Type>>();

        public RegionManager(IContainerExtension container, IRegionBehaviorFactory behaviors)
        {
            _container = container;
            _behaviors = behaviors;
            Regions = new RegionCollection(this);
        }

        public IRegionCollection Regions { get; }

        /// <summary>Shows the view type in the region: now if the region exists, else when it is created.</summary>
        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            _registeredViews.Add(new KeyValuePair<string, Type>(regionName, viewType));
            if (Regions.ContainsRegionWithName(regionName)) Regions[regionName].Add(CreateView(viewType));
            return this;
        }

        /// <summary>
        /// Navigates the region to source, a registered navigation name or a view type's (full) name,
        /// followed by an optional query. The active views may veto (IConfirmNavigationRequest); they
        /// then hear OnNavigatedFrom; a view of that name in the region that accepts the request
        /// (IsNavigationTarget) is reused, else a new one is made; it is activated and hears OnNavigatedTo.
        /// </summary>
        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters = null)
        {
            // Failures surface as exceptions in this stub: an unknown region throws
            // KeyNotFoundException and an unknown view name throws InvalidOperationException. A
            // veto just stops silently. Prism reports all of these to the navigation callback as a
            // failed NavigationResult instead.
            var region = Regions[regionName];
            int q = source.IndexOf('?');
            var name = q < 0 ? source : source.Substring(0, q);
            var parameters = new NavigationParameters(q < 0 ? null : source.Substring(q));
            if (navigationParameters != null) foreach (var p in navigationParameters) parameters.Add(p.Key, p.Value);
            var context = new NavigationContext(parameters);
            Confirm(new Queue<IConfirmNavigationRequest>(region.ActiveViews.SelectMany(Parts<IConfirmNavigationRequest>).ToList()), context, () =>
            {
                foreach (var v in region.ActiveViews.ToList()) foreach (var n in Parts<INavigationAware>(v)) n.OnNavigatedFrom(context);
                ContainerExtensions.NavigationTargets.TryGetValue(name, out var type);
                // Only the first part that is INavigationAware is asked IsNavigationTarget: the
                // view if it implements it, else its view model. Prism asks both the view and the
                // view model, and reuses a candidate only when each one that implements
                // INavigationAware accepts.
                var view = region.Views.FirstOrDefault(v => (v.GetType() == type || v.GetType().FullName == name || v.GetType().Name == name)
                    && (Parts<INavigationAware>(v).FirstOrDefault()?.IsNavigationTarget(context) ?? true));
                if (view == null)
                {
                    region.Add(view = CreateView(type ?? throw new InvalidOperationException("No view is registered for navigation as " + name + ".")));
                }
                region.Activate(view);
                foreach (var n in Parts<INavigationAware>(view)) n.OnNavigatedTo(context);
            });
        }

        static void Confirm(Queue<IConfirmNavigationRequest> pending, NavigationContext context, Action proceed)
        {
            if (pending.Count == 0) proceed();
            else pending.Dequeue().ConfirmNavigationRequest(context, ok => { if (ok) Confirm(pending, context, proceed); });
        }

        /// <summary>The view and its view model (DataContext), where each is a T.</summary>
        internal static IEnumerable<T> Parts<T>(object view) where T : class
        {
            if (view is T v) yield return v;
            if ((view as FrameworkElement)?.DataContext is T vm && !ReferenceEquals(vm, view)) yield return vm;
        }

        object CreateView(Type viewType)
        {
            var view = _container.Resolve(viewType);
            ViewModelLocator.AutoWire(view);
            return view;
        }

        void OnRegionAdded(IRegion region)
        {
            region.RegionManager = this;
            foreach (var key in _behaviors)
            {
                var behavior = _behaviors.CreateFromKey(key);
                behavior.Region = region;
                behavior.Attach();
            }
            foreach (var r in _registeredViews.Where(r => r.Key == region.Name).ToList()) region.Add(CreateView(r.Value));
        }

        class RegionCollection : IRegionCollection
        {
            readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();
            readonly RegionManager _manager;

            public RegionCollection(RegionManager manager) { _manager = manager; }

            public IRegion this[string regionName] => _regions.TryGetValue(regionName, out var r) ? r
                : throw new KeyNotFoundException("The region manager does not contain the region " + regionName + ".");

            public void Add(IRegion region)
            {
                _regions.Add(region.Name, region);
                _manager.OnRegionAdded(region);
            }

            /// <summary>
            /// The removed region keeps its RegionManager in this stub, whereas Prism sets it to
            /// null.
            /// </summary>
            public bool Remove(string regionName) => _regions.Remove(regionName);
            public bool ContainsRegionWithName(string regionName) => _regions.ContainsKey(regionName);
            public IEnumerator<IRegion> GetEnumerator() => _regions.Values.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        // An element whose RegionName is set becomes a region as soon as it has a region manager,
        // which it inherits from the window the application set it on (SetRegionManager).
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached("RegionName",
            typeof(string), typeof(RegionManager), new PropertyMetadata(null, (d, e) => CreateRegion(d)));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached("RegionManager",
            typeof(IRegionManager), typeof(RegionManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, (d, e) => CreateRegion(d)));

        static readonly DependencyProperty RegionProperty = DependencyProperty.RegisterAttached("Region", typeof(IRegion), typeof(RegionManager), null);

        public static string GetRegionName(DependencyObject d) => (string)d.GetValue(RegionNameProperty);
        public static void SetRegionName(DependencyObject d, string value) => d.SetValue(RegionNameProperty, value);
        public static IRegionManager GetRegionManager(DependencyObject d) => (IRegionManager)d.GetValue(RegionManagerProperty);
        public static void SetRegionManager(DependencyObject d, IRegionManager value) => d.SetValue(RegionManagerProperty, value);

        static void CreateRegion(DependencyObject d)
        {
            var name = GetRegionName(d);
            var manager = GetRegionManager(d);
            if (name == null || manager == null || d.GetValue(RegionProperty) != null) return;
            var region = new Region(name);
            d.SetValue(RegionProperty, region);
            switch (d)
            {
                case Selector selector:
                    region.SingleActive = true;
                    selector.ItemsSource = region.Views;
                    region.ActiveViews.CollectionChanged += (s, e) => { if (region.ActiveViews.FirstOrDefault() is object a) selector.SelectedItem = a; };
                    selector.SelectionChanged += (s, e) =>
                    {
                        if (e.OriginalSource == selector) foreach (var v in e.AddedItems) if (region.Views.Contains(v)) region.Activate(v);
                    };
                    break;
                case ItemsControl items:
                    region.AllActive = true;
                    items.ItemsSource = region.Views;
                    break;
                case ContentControl content:
                    region.SingleActive = true;
                    region.ActiveViews.CollectionChanged += (s, e) => content.Content = region.ActiveViews.FirstOrDefault();
                    region.Views.CollectionChanged += (s, e) =>
                    {
                        if (e.Action == NotifyCollectionChangedAction.Add && !region.ActiveViews.Any()) region.Activate(e.NewItems[0]);
                    };
                    break;
                default:
                    throw new InvalidOperationException("No region can be made on a " + d.GetType().Name + ".");
            }
            manager.Regions.Add(region);
        }
    }
}

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        /// <summary>When true, the view's DataContext becomes its view model (see ViewModelLocationProvider).</summary>
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached("AutoWireViewModel",
            typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, (d, e) =>
            {
                if ((bool?)e.NewValue == true && d is FrameworkElement fe && ViewModelLocationProvider.GetViewModel(d.GetType()) is object vm) fe.DataContext = vm;
            }));

        public static bool? GetAutoWireViewModel(DependencyObject d) => (bool?)d.GetValue(AutoWireViewModelProperty);
        public static void SetAutoWireViewModel(DependencyObject d, bool? value) => d.SetValue(AutoWireViewModelProperty, value);

        /// <summary>Gives a view that a region or dialog made, and that has no DataContext yet, its view model.</summary>
        internal static void AutoWire(object view)
        {
            if (view is FrameworkElement fe && fe.DataContext == null && GetAutoWireViewModel(fe) == null)
                SetAutoWireViewModel(fe, true);
        }
    }
}
