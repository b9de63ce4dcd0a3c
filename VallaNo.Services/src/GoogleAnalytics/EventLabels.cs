/*
 * Holds two string constants for use as analytics event labels.
 */
namespace VallaNo.Services.GoogleAnalytics
{
    public class EventLabels
    {
        public const string OpenProject = "OpenProject";
        public const string SaveProject = "SaveProject";
    }
}
