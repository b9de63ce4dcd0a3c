using VallaNo.Infrastructure;
using VallaNo.Modules.Nimble.Menus;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace VallaNo.Modules
{
    [Module(ModuleName = "NimbleModule")]
    public class NimbleModule : IModule
    {
        /// <summary>
        /// Only adds the Nimble group view to the outlook bar region; nothing is registered here.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)// Just register the view
        {
            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion(RegionNames.OutlookBarGroupRegion, typeof(NimbleGroup));
        }
    }
}
