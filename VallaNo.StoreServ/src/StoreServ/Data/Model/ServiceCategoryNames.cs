/*
 * Display strings for service levels; because they are const, their values are compiled into each
 * caller.
 */
namespace StoreServ.Data.Model
{
    public class ServiceCategoryNames
    {
        public const string NextBusinessDay = "Next Business Day";
        public const string FourHours = "4 Hours";
        public const string OnsiteExchange = "Onsite Exchange";
        public const string OnsiteExchangeJapan = "Onsite Exchange (Japan only)";
        public const string PartsExchange = "Parts Exchange";
    }
}
