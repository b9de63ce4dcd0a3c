// Stand-in for the Prism library (Prism.Ioc, Prism.Modularity, Prism.Unity: container abstraction on
// the Unity package, modules, and the application base that starts it all), written for this project.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Unity;
using Unity.Lifetime;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance, string name = null);
        IContainerRegistry RegisterSingleton(Type from, Type to, string name = null);
        IContainerRegistry Register(Type from, Type to, string name = null);
        bool IsRegistered(Type type, string name = null);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry { }

    public static class ContainerExtensions
    {
        /// <summary>View type registered for navigation under each name.</summary>
        internal static readonly Dictionary<string, Type> NavigationTargets = new Dictionary<string, Type>();

        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
        public static T Resolve<T>(this IContainerProvider provider, string name) => (T)provider.Resolve(typeof(T), name);

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance, string name = null) => registry.RegisterInstance(typeof(T), instance, name);
        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry) => registry.RegisterSingleton(typeof(T), typeof(T));
        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry, string name = null) where TTo : TFrom => registry.RegisterSingleton(typeof(TFrom), typeof(TTo), name);
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry, string name = null) where TTo : TFrom => registry.Register(typeof(TFrom), typeof(TTo), name);
        public static bool IsRegistered<T>(this IContainerRegistry registry, string name = null) => registry.IsRegistered(typeof(T), name);

        /// <summary>Registers a view that a region navigates to by name (default: the view type's name).</summary>
        public static void RegisterForNavigation(this IContainerRegistry registry, Type viewType, string name)
        {
            NavigationTargets[name] = viewType;
            registry.Register(typeof(object), viewType, name);
        }

        public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
            => registry.RegisterForNavigation(typeof(TView), name ?? typeof(TView).Name);

        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null)
        {
            ViewModelLocationProvider.Register<TView, TViewModel>();
            registry.RegisterForNavigation(typeof(TView), name ?? typeof(TView).Name);
        }

        /// <summary>Registers a view that IDialogService shows by name (default: the view type's name).</summary>
        public static void RegisterDialog<TView>(this IContainerRegistry registry, string name = null)
            => registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);

        public static void RegisterDialog<TView, TViewModel>(this IContainerRegistry registry, string name = null) where TViewModel : IDialogAware
        {
            ViewModelLocationProvider.Register<TView, TViewModel>();
            registry.RegisterDialog<TView>(name);
        }
    }
}

namespace Prism.Unity
{
    /// <summary>The Prism container calls handed on to a Unity container.</summary>
    public class UnityContainerExtension : IContainerExtension
    {
        public UnityContainerExtension() : this(new UnityContainer()) { }
        public UnityContainerExtension(IUnityContainer container) { Instance = container; }

        public IUnityContainer Instance { get; }

        public object Resolve(Type type) => Instance.Resolve(type, null);
        public object Resolve(Type type, string name) => Instance.Resolve(type, name);

        public IContainerRegistry RegisterInstance(Type type, object instance, string name = null)
        {
            Instance.RegisterInstance(type, name, instance, new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to, string name = null)
        {
            Instance.RegisterType(from, to, name, new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry Register(Type from, Type to, string name = null)
        {
            Instance.RegisterType(from, to, name, null);
            return this;
        }

        public bool IsRegistered(Type type, string name = null) => Instance.IsRegistered(type, name);
    }

    /// <summary>
    /// Application base: on start-up it builds the container, registers Prism's services and the
    /// app's types, fills the module catalogue, creates the shell (whose regions then appear),
    /// initializes each module (RegisterTypes, then OnInitialized) and shows the shell.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        IContainerExtension _container;

        public IContainerProvider Container => _container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Initialize();
        }

        protected virtual void Initialize()
        {
            _container = new UnityContainerExtension();
            ViewModelLocationProvider.SetDefaultViewModelFactory(_container.Resolve);
            var catalog = new ModuleCatalog();
            _container.RegisterInstance(typeof(IContainerExtension), _container)
                .RegisterInstance(typeof(IContainerProvider), _container)
                .RegisterInstance(typeof(IModuleCatalog), catalog)
                .RegisterInstance(typeof(IEventAggregator), new EventAggregator())
                .RegisterSingleton(typeof(IRegionBehaviorFactory), typeof(RegionBehaviorFactory))
                .RegisterSingleton(typeof(IRegionManager), typeof(RegionManager))
                .RegisterSingleton(typeof(IDialogService), typeof(DialogService));
            RegisterTypes(_container);
            ConfigureModuleCatalog(catalog);
            ConfigureDefaultRegionBehaviors(_container.Resolve<IRegionBehaviorFactory>());
            var shell = CreateShell();
            if (shell != null)
            {
                ViewModelLocator.AutoWire(shell);
                RegionManager.SetRegionManager(shell, _container.Resolve<IRegionManager>());
                InitializeShell(shell);
            }
            foreach (var info in catalog.Modules)
            {
                var module = (IModule)_container.Resolve(info.ModuleType);
                module.RegisterTypes(_container);
                module.OnInitialized(_container);
            }
            if (shell != null) OnInitialized();
        }

        protected abstract Window CreateShell();
        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog) { }
        /// <summary>
        /// Empty in this stub, so no region behaviours are added unless a subclass adds them.
        /// Prism's default adds its standard region behaviours here.
        /// </summary>
        protected virtual void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors) { }
        protected virtual void InitializeShell(Window shell) => MainWindow = shell;
        protected virtual void OnInitialized() => MainWindow?.Show();
    }
}

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }

    public class ModuleInfo
    {
        public ModuleInfo(Type moduleType)
        {
            ModuleType = moduleType;
            ModuleName = moduleType.GetCustomAttribute<ModuleAttribute>()?.ModuleName ?? moduleType.Name;
        }

        public string ModuleName { get; }
        public Type ModuleType { get; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
        IModuleCatalog AddModule(ModuleInfo moduleInfo);
    }

    /// <summary>The modules to load, in the order they were added; a name is taken once.</summary>
    public class ModuleCatalog : IModuleCatalog
    {
        readonly List<ModuleInfo> _modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules => _modules;

        public IModuleCatalog AddModule(ModuleInfo moduleInfo)
        {
            if (_modules.Exists(m => m.ModuleName == moduleInfo.ModuleName))
                throw new InvalidOperationException("Module " + moduleInfo.ModuleName + " is already in the catalog.");
            _modules.Add(moduleInfo);
            return this;
        }
    }

    public static class ModuleCatalogExtensions
    {
        public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog) where T : IModule => catalog.AddModule(new ModuleInfo(typeof(T)));
    }
}
