/*
 * Holds one price-list row: a part number, its description and a price that may be absent.
 */
using System;

namespace VallaNo.Services.MyPRS
{
    [Serializable]
    public class PriceSKU
    {
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public double? Price { get; set; }
    }
}
