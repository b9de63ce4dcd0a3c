/*
 * Maps the first three columns of each parsed row, in order, to part number, description and
 * price.
 */
using TinyCsvParser.Mapping;

namespace VallaNo.Services.MyPRS
{
    public class CsvPriceFileMapping : CsvMapping<PriceSKU>
    {
        public CsvPriceFileMapping()
        {
            MapProperty(0, x => x.PartNumber);
            MapProperty(1, x => x.Description);
            MapProperty(2, x => x.Price);
        }
    }
}
