/*
 * One currency as LocalizerService.GetCurrencies builds it from region data.
 */
namespace VallaNo.Services.localizer
{
    public class Currency
    {
        public string IsoSymbol { get; set; }
        public string Symbol { get; set; }
        public string EnglishName { get; set; }
    }
}
