/*
 * Contract for auto-configuration searches that turn an AutoConfigurationQuery into a list of
 * SizingConfiguration results.
 */
using VallaNo.ServiceModel;
using VallaNo.StoreOnce.Data;

namespace VallaNo.StoreOnce.Configuration
{
    public interface IAutoConfigurationAlgorithm
    {
        ListResult<SizingConfiguration> Query(AutoConfigurationQuery query);
    }
}
