using GuiLabs.Undo;
using Prism.Ioc;
using Prism.Logging;
using Prism.Modularity;
using VallaNo.Infrastructure;
using VallaNo.Infrastructure.Loggers;
using VallaNo.Modules.Home;
using VallaNo.Services;

namespace VallaNo.Shell
{
    /// <summary>
    /// What the application registers and loads, apart from the window: the services the modules'
    /// view models ask for, and the module catalogue.
    /// </summary>
    public static class ShellSetup
    {
        /// <summary>The tracker is made by the caller: Analytics.CreateDefault needs Windows.</summary>
        public static void Register(IContainerRegistry registry, IAnalytics tracker)
        {
            var settings = new GlobalSettingService();
            registry.RegisterInstance<IGlobalSettingService>(settings)
                .RegisterSingleton<ILoggerFacade, Logger>()
                .RegisterSingleton<Dialogs.IDialogService, Dialogs.DialogService>()
                .RegisterSingleton<IMessageBoxService, MessageBoxService>()
                .RegisterInstance(tracker, ServiceNames.TrackerService)
                .RegisterInstance<ILocalizerService>(new LocalizerService(settings.GetString("Language")), ServiceNames.LocalizerService);
            // One history per module page, under its module's name: the page's view models ask for it by that
            // name, so they record into the history its Undo reads, and another page's Undo leaves it alone.
            foreach (var page in new[] { nameof(Modules.StoreServModule), nameof(Modules.StoreOnce.StoreOnceModule), nameof(Modules.NimbleModule), nameof(Modules.MerlinModule) })
                registry.RegisterSingleton<ActionManager, ActionManager>(page);
        }

        /// <summary>Each module in the build: one line each (its project referenced by Shell.csproj).</summary>
        public static void AddModules(IModuleCatalog catalog)
        {
            catalog.AddModule<HomeModule>();
            catalog.AddModule<VallaNo.Modules.StoreServModule>();
            catalog.AddModule<VallaNo.Modules.StoreOnce.StoreOnceModule>();
            catalog.AddModule<VallaNo.Modules.NimbleModule>();
            catalog.AddModule<VallaNo.Modules.MerlinModule>();
        }
    }
}
