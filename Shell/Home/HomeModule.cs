/*
 * Registers the welcome view for navigation so the shell can show it as the home page; nothing
 * runs once the module is initialized.
 */
using Prism.Ioc;
using Prism.Modularity;
using VallaNo.Infrastructure;
using VallaNo.Modules.Home.Views;

namespace VallaNo.Modules.Home
{
    /// <summary>The home page (NavParameterNames.HomePage) that the shell shows first.</summary>
    [Module(ModuleName = "HomeModule")]
    public class HomeModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry) => containerRegistry.RegisterTypeForNavigation<WelcomeView>();

        public void OnInitialized(IContainerProvider containerProvider) { }
    }
}
