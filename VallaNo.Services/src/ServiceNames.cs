/*
 * String keys for services, each equal to its own field name; for example, SettingsService holds
 * "SettingsService".
 */
namespace VallaNo.Services
{
    public static class ServiceNames
    {
        public static string LocalizerService = "LocalizerService";
        public static string TrackerService = "TrackerService";
        public static string SettingsService = "SettingsService";
        public static string PluginService = "PluginService";
        public static string TaskBarService = "TaskBarService";
        public static string DialogService = "DialogService";
        public static string MessageBoxService = "MessageBoxService";
    }
}
