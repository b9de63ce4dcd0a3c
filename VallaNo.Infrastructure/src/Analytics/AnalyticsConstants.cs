/*
 * Fixed category and action strings for analytics events. Being const, their values are copied
 * into calling assemblies at compile time, so an edit needs those assemblies rebuilt.
 */
namespace VallaNo.Infrastructure.Analytics
{
    public sealed class AnalyticsConstants
    {
        public const string VALLANO_CATEGORY = "VallaNo";
        public const string STORE_ONCE_CATEGORY = "StoreOnce";

        public const string ACTION_SYSTEM_ADDED = "SystemAdded";
        public const string ACTION_SYSTEM_EDITED = "SystemEdited";
        public const string ACTION_MIXED_DRIVE_SYSTEM = "MixedDriveSystemUsed";
    }
}
