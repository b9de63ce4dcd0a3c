using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using VallaNo.Infrastructure;
using VallaNo.Modules.StoreServ.Managers;
using VallaNo.Modules.StoreServ.Menus;
using VallaNo.Modules.StoreServ.ViewModels;
using VallaNo.Modules.StoreServ.Views;

namespace VallaNo.Modules
{
    /// <summary>
    /// The module registers its view models, main view and dialogs, and contributes its menu group
    /// view.
    /// </summary>
    public class StoreServModule : IModule
    {
        /// <summary>
        /// The project manager is one instance for this module and Merlin; the main view model is
        /// one instance for the menu group and the main view. Dialog names carry the module's name
        /// so they don't clash with the other modules' dialogs.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            if (!containerRegistry.IsRegistered<ProjectManager>())
                containerRegistry.RegisterSingleton<ProjectManager>();
            containerRegistry.RegisterSingleton<StoreServViewModel>();
            containerRegistry.RegisterTypeForNavigation<DefaultView>();
            containerRegistry.RegisterDialog<CapacityWizardView, CapacityWizardViewModel>("StoreServCapacityWizard");
            containerRegistry.RegisterDialog<EnclosurePopupView, EnclosurePopupViewModel>("StoreServEnclosurePopupView");
            containerRegistry.RegisterDialog<InfosightWizardView, InfosightWizardViewModel>("StoreServInfosightWizard");
            containerRegistry.RegisterDialog<DataReductionCalculatorView, DataReductionCalculatorViewModel>("StoreServDataReductionCalculator");
        }

        /// <summary>
        /// Notifies the module that it has be initialized.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Adds the StoreServ menu group to the shell's outlook bar region by type, so the
            // region creates the view when it is shown.
            containerProvider.Resolve<IRegionManager>()
                .RegisterViewWithRegion(RegionNames.OutlookBarGroupRegion, typeof(StoreServGroup));
        }
    }
}
