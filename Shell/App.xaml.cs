/*
 * Starts the Prism application in a fixed order. The command-line arguments are kept before base
 * startup runs, then services and modules are registered. The saved theme is applied before the
 * shell window is resolved. Only once initialization ends is the home page shown, then the
 * optional project from the command line is opened and the update check starts.
 */
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using VallaNo.Configuration;
using VallaNo.Infrastructure;
using VallaNo.Services;

namespace VallaNo.Shell
{
    /// <summary>
    /// The program start: registrations, module catalogue, theme, shell window, then the home page,
    /// the project file given on the command line and a silent update check.
    /// </summary>
    public partial class App : PrismApplication
    {
        string[] _args;

        protected override void OnStartup(StartupEventArgs e)
        {
            // This is stored before base.OnStartup, because that call goes on to OnInitialized,
            // which reads the arguments.
            _args = e.Args;
            base.OnStartup(e);
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            ShellSetup.Register(containerRegistry, Analytics.CreateDefault("VallaNo", GetType().Assembly.GetName().Version.ToString()));
            // It is a singleton so the window and OnInitialized get the same view model, and
            // OpenProject acts on the one the user sees.
            containerRegistry.RegisterSingleton<ShellViewModel>();
        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog) => ShellSetup.AddModules(moduleCatalog);

        protected override void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
            => regionBehaviors.AddIfMissing(RegionManagerAwareBehavior.BehaviorKey, typeof(RegionManagerAwareBehavior));

        protected override Window CreateShell()
        {
            // The theme is set before the window is resolved, so the window is built with it.
            TelerikThemes.SetTheme(Container.Resolve<IGlobalSettingService>().GetString("Theme"));
            return Container.Resolve<ShellWindow>();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            Commands.NavigateCommand.Execute(NavParameterNames.HomePage);
            // Only the first argument is treated as a project path. The home page is requested
            // first, so a failed open still leaves the home page shown.
            if (_args.Length > 0) Container.Resolve<ShellViewModel>().OpenProject(_args[0]);
            Updater.CheckForUpdates(ShellSettings.Current.UpdateServiceUri, Container.Resolve<ILocalizerService>(ServiceNames.LocalizerService),
                Container.Resolve<IAnalytics>(ServiceNames.TrackerService));
        }
    }
}
