/*
 * Describes a loaded price list: its rows, a part-number index, and fields parsed from a
 * bracketed, dash-separated metadata string, with currency display data attached afterward.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace VallaNo.Services.MyPRS
{
    public enum PriceFileType
    {
        Custom,
        MyPRS
    }

    [Serializable]
    public class PriceFile
    {
        public string FileName { get; set; }
        public string Country { get; set; }
        public string Language { get; set; }
        public string Currency { get; set; }
        public string CurrencySymbol { get; set; }
        public string CurrencyEnglishName { get; set; }
        public string PriceListId { get; set; }
        public string PriceTerm { get; set; }
        /// <summary>
        /// Stays at construction time unless the metadata gives an integer year, month and day.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Now;
        public List<PriceSKU> PriceList { get; set; }
        /// <summary>
        /// Built once from PriceList by Data.ImportPriceFile; later changes to PriceList don't
        /// reach it.
        /// </summary>
        public Dictionary<string, PriceSKU> PriceDict { get; set; }
        public PriceFileType FileType { get; set; }

        public PriceFile()
        {
        }

        public PriceFile(string metadata)
        {
            // Takes the first text inside parentheses and splits it on dashes; e.g.
            // "(XX-USD-P1-T2-y-m-d-EN)" gives eight parts: country, currency, id, term, year,
            // month, day, language. Fewer than eight parts leave the file Custom with nothing set.
            string[] pricelistMetadata = Regex.Match(metadata, @"(?<=\().+?(?=\))").Value.Split('-');

            if (pricelistMetadata.Length > 7)
            {
                FileType = PriceFileType.MyPRS;
                Country = pricelistMetadata[0];
                Currency = pricelistMetadata[1];
                PriceListId = pricelistMetadata[2];
                PriceTerm = pricelistMetadata[3];
                Language = pricelistMetadata[7];
                if (int.TryParse(pricelistMetadata[4], out int y) &&
                    pricelistMetadata.Length > 5 &&
                    int.TryParse(pricelistMetadata[5], out int m) &&
                    pricelistMetadata.Length > 6 &&
                    int.TryParse(pricelistMetadata[6], out int d)
                    )
                {
                    Date = new DateTime(y, m, d);
                }
            }
        }

        public void SetCurrency(Currency currency)
        {
            // A null currency clears all three fields, including the parsed ISO code.
            this.Currency = currency?.IsoSymbol;
            this.CurrencySymbol = currency?.Symbol;
            this.CurrencyEnglishName = currency?.EnglishName;
        }
    }
}
