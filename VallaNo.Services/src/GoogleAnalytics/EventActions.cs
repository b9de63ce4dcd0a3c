/*
 * Holds one string constant that names an analytics event action.
 */
namespace VallaNo.Services.GoogleAnalytics
{
    public class EventActions
    {
        public const string Actions = "Actions";
    }
}
