/*
 * Declares a single read-write string, NavigationPath.
 */
namespace VallaNo.Infrastructure
{
    public interface INavigationItem
    {
        string NavigationPath { get; set; }
    }
}
