/*
 * Shared string keys for a navigation parameter, the home page, and the Prism regions that views
 * are placed into.
 */
namespace VallaNo.Infrastructure
{
    public class NavParameterNames
    {
        public const string Open = "Open";
        /// <summary>
        /// This value is a full view type name, not a short key.
        /// </summary>
        public const string HomePage = "VallaNo.Modules.Home.Views.WelcomeView";
    }

    public class RegionNames
    {
        public static string ContentRegion = "ContentRegion";
        public static string RibbonTabRegion = "RibbonTabRegion";
        public static string OutlookBarGroupRegion = "OutlookBarGroupRegion";
        public const string BackstageRegion = "BackstageRegion";
        public const string QuickAccessToolBarRegion = "QuickAccessToolBarRegion";
    }
}
