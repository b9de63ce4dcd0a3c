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
        public static void Register(IContainerRegistry registry)
        {
            var settings = new GlobalSettingService();
            var version = typeof(ShellSetup).Assembly.GetName().Version.ToString();
            registry.RegisterInstance<IGlobalSettingService>(settings)
                .RegisterSingleton<ILoggerFacade, Logger>()
                .RegisterSingleton<Dialogs.IDialogService, Dialogs.DialogService>()
                .RegisterSingleton<IMessageBoxService, MessageBoxService>()
                // One history, so a page's sub-view models record into the history its Undo reads.
                .RegisterSingleton<ActionManager>()
                .RegisterInstance<IAnalytics>(Analytics.CreateDefault("VallaNo", version), ServiceNames.TrackerService)
                .RegisterInstance<ILocalizerService>(new LocalizerService(settings.GetString("Language")), ServiceNames.LocalizerService);
        }

        /// <summary>Each module in the build: one line each (its project referenced by Shell.csproj).</summary>
        public static void AddModules(IModuleCatalog catalog)
        {
            catalog.AddModule<HomeModule>();
        }
    }
}
