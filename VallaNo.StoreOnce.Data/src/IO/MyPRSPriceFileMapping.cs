/*
 * Tells TinyCsvParser to fill each item's SKU, name and price from CSV columns 0, 1 and 2 of a
 * row.
 */
namespace VallaNo.StoreOnce.IO
{
    using VallaNo.Infrastructure.Logistics;
    using TinyCsvParser.Mapping;

    public class MyPRSPriceFileMapping : CsvMapping<MyPRSPriceItem>
    {
        public MyPRSPriceFileMapping()
            : base()
        {
            this.MapProperty(0, x => x.SKU);
            this.MapProperty(1, x => x.Name);
            this.MapProperty(2, x => x.Price);
        }
    }
}
