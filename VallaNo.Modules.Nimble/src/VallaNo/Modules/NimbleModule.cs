using VallaNo.Infrastructure;
using VallaNo.Modules.Nimble.Menus;
using VallaNo.Modules.Nimble.Models;
using VallaNo.Modules.Nimble.ViewModels;
using VallaNo.Modules.Nimble.Views;
using VallaNo.Modules.Nimble.Views.Dialogs;
using Nimble.Data;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace VallaNo.Modules
{
    [Module(ModuleName = "NimbleModule")]
    public class NimbleModule : IModule
    {
        /// <summary>
        /// Registers the catalogue, the main view model (one instance shared by the page and the
        /// view models that take it), the page for navigation and the dialogs by name.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<NimbleRepository>();
            containerRegistry.RegisterSingleton<NimbleViewModel>();
            containerRegistry.RegisterTypeForNavigation<DefaultView>();
            containerRegistry.RegisterDialog<CustomNetworkSetupView, CustomNetworkSetupViewModel>("CustomNetworkSetup");
            containerRegistry.RegisterDialog<DataReductionCalculatorView, DataReductionCalculatorViewModel>("NimbleDataReductionCalculator");
            containerRegistry.RegisterDialog<CapacityRequirementsDialogView, CapacityRequirementsDialogViewModel>("CapacityRequirementsDialog");
            containerRegistry.RegisterDialog<CurrencySelectionView, CurrencySelectionViewModel>("CurrencySelection");
            containerRegistry.RegisterDialog<InputDynamicSKUView, InputDynamicSKUViewModel>("InputDynamicSKU");
            containerRegistry.RegisterDialog<InfosightWizardView, InfosightWizardViewModel>("InfosightWizard");
        }

        /// <summary>
        /// Adds the Nimble group view to the outlook bar region; arrays publish their changes
        /// through the shell's event aggregator.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            StorageArray.EventAggregator = containerProvider.Resolve<IEventAggregator>();
            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion(RegionNames.OutlookBarGroupRegion, typeof(NimbleGroup));
        }
    }
}
