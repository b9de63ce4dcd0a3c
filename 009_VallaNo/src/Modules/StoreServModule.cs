using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using VallaNo.Infrastructure;
using VallaNo.Modules.StoreServ.Menus;

namespace VallaNo.Modules
{
    /// <summary>
    /// The module registers no types of its own and only contributes its menu group view.
    /// </summary>
    public class StoreServModule : IModule
    {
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
