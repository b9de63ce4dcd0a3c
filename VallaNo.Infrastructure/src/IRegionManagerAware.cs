/*
 * Lets an object hold a settable Prism IRegionManager.
 */
using Prism.Regions;

namespace VallaNo.Infrastructure
{
    public interface IRegionManagerAware
    {
        IRegionManager RegionManager { get; set; }
    }
}
