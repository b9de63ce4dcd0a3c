/*
 * Declares a DefaultNavigationPath string that has a getter and no setter.
 */
namespace VallaNo.Infrastructure
{
    public interface IOutlookBarGroup
    {
        string DefaultNavigationPath { get; }
    }
}
