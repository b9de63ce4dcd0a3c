using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using VallaNo.Infrastructure;
using VallaNo.Modules.Merlin.Menus;
using VallaNo.Modules.Merlin.ViewModels;
using VallaNo.Modules.Merlin.Views;
using VallaNo.Modules.Merlin.Views.Dialogs;
using VallaNo.Modules.StoreServ.Managers;
using VallaNo.Modules.StoreServ.ViewModels;

namespace VallaNo.Modules
{
    /// <summary>
    /// The module registers its view models, main view and dialogs, contributes its menu group
    /// view and starts the performance engine.
    /// </summary>
    public class MerlinModule : IModule
    {
        /// <summary>
        /// The project manager is one instance for this module and StoreServ; the main view model is
        /// one instance for the menu group, the main view and the workloads view.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            if (!containerRegistry.IsRegistered<ProjectManager>())
                containerRegistry.RegisterSingleton<ProjectManager>();
            containerRegistry.RegisterSingleton<MerlinViewModel>();
            containerRegistry.RegisterTypeForNavigation<DefaultView>();
            containerRegistry.RegisterDialog<CapacityWizard, CapacityWizardViewModel>(nameof(CapacityWizard));
            containerRegistry.RegisterDialog<EnclosurePopupView, EnclosurePopupViewModel>(nameof(EnclosurePopupView));
            containerRegistry.RegisterDialog<DataReductionCalculator, DataReductionCalculatorViewModel>(nameof(DataReductionCalculator));
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            containerProvider.Resolve<IRegionManager>()
                .RegisterViewWithRegion(RegionNames.OutlookBarGroupRegion, typeof(MerlinGroup));
            containerProvider.Resolve<MerlinViewModel>().InitializePEM();
        }
    }
}
