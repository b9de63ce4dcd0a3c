/*
 * Holds one currency's ISO code, display symbol and English name, as built from region data.
 */
using System;

namespace VallaNo.Services.MyPRS
{
    [Serializable]
    public class Currency
    {
        public string IsoSymbol { get; set; }
        public string Symbol { get; set; }
        public string EnglishName { get; set; }
    }
}
