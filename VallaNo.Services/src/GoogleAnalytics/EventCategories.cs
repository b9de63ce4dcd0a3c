/*
 * Holds three string constants for use as analytics event categories.
 */
namespace VallaNo.Services.GoogleAnalytics
{
    public class EventCategories
    {
        public const string Nimble = "Nimble";
        public const string StoreServ = "StoreServ";
        public const string Primera = "Primera";
    }
}
