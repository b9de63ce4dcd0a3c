using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using VallaNo.Infrastructure;
using VallaNo.Modules.StoreOnce.ViewModels;
using VallaNo.Modules.StoreOnce.Views;
using VallaNo.Services;
using VallaNo.StoreOnce.IO;

namespace VallaNo.Modules.StoreOnce
{
    /// <summary>
    /// The StoreOnce module: the catalogue repository, the sizer page (navigated to by its full type
    /// name), the wizards and system dialogs that its interaction requests show (by view name), and
    /// its group in the outlook bar. The display settings persist through the global settings.
    /// </summary>
    [Module(ModuleName = "StoreOnceModule")]
    public class StoreOnceModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(DataRepository.Instance);
            containerRegistry.RegisterSingleton<ScenarioViewModel>();
            containerRegistry.RegisterTypeForNavigation<DefaultView>();
            containerRegistry.RegisterDialog<BasicScenarioView>(nameof(BasicScenarioView));
            containerRegistry.RegisterDialog<AdvancedScenarioView>(nameof(AdvancedScenarioView));
            containerRegistry.RegisterDialog<ImportJobsView>(nameof(ImportJobsView));
            containerRegistry.RegisterDialog<SimplivityWizardView>(nameof(SimplivityWizardView));
            containerRegistry.RegisterDialog<SystemDesignerView>(nameof(SystemDesignerView));
            containerRegistry.RegisterDialog<SystemView>(nameof(SystemView));
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            AmbientState.Instance.Settings = containerProvider.Resolve<IGlobalSettingService>();
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(RegionNames.OutlookBarGroupRegion, typeof(StoreOnceGroup));
        }
    }
}
