/*
 * Loads a price file into a PriceFile: .xlsx files are read with ClosedXML, and other files must
 * start with a "PN Basket:" line and are read as tab-separated text. Both readers pass a metadata
 * string to the PriceFile constructor, add currency display data from GetCurrencies, and
 * ImportPriceFile then indexes the rows by part number.
 */
using ClosedXML.Excel;
using VallaNo.Services.MyPRS;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TinyCsvParser;

namespace VallaNo.Services.MyPRS
{
    public static class Data
    {
        /// <summary>
        /// Only the first line is read; an empty file gives a null line and throws, which
        /// ImportPriceFile reports as an invalid price file.
        /// </summary>
        private static bool IsFileValid(string filepath)
        {
            using (StreamReader sr = new StreamReader(filepath))
            {
                return sr.ReadLine().StartsWith("PN Basket:");
            }
        }

        public static PriceFile ImportPriceFile(string filepath)
        {
            if (!File.Exists(filepath)) throw new Exception("Cannot find file " + filepath);
            try
            {
                PriceFile pricefile = null;
                if (string.Equals(Path.GetExtension(filepath), ".xlsx", StringComparison.OrdinalIgnoreCase))
                    pricefile = ImportFromExcel(filepath);
                else if (IsFileValid(filepath))
                    pricefile = ImporFromCSV(filepath);
                else
                    throw new Exception("unsupported file format");

                // Duplicate part numbers make ToDictionary throw, so the whole import fails
                // instead of keeping one row.
                pricefile.PriceDict = pricefile.PriceList.ToDictionary(p => p.PartNumber, o => o);

                return pricefile;
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including the unsupported format, is rethrown with
                // the original kept as the inner exception.
                throw new Exception("File " + Path.GetFileName(filepath) + " is not a valid price file.", ex);
            }
        }

        private static PriceFile ImporFromCSV(string filepath)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Get metadata
            string metadata = GetMetaData(filepath);

            // Tab-separated, with the first line skipped as a header; rows that fail to map to
            // PriceSKU are dropped by the IsValid filter instead of failing the import.
            var csvParserOptions = new CsvParserOptions(true, '\t');
            var csvMapper = new CsvPriceFileMapping();
            var csvParser = new CsvParser<PriceSKU>(csvParserOptions, csvMapper);

            PriceFile pricefile = new PriceFile(metadata)
            {
                PriceList = csvParser.ReadFromFile(filepath, Encoding.ASCII)
                .Where(x => x.IsValid)
                .Select(x => x.Result)
                .ToList()
            };

            // With no matching ISO code, SetCurrency(null) clears Currency too, unlike the Excel
            // path, which keeps the parsed code.
            var currency = GetCurrencies().FirstOrDefault(x => x.IsoSymbol == pricefile.Currency);
            pricefile.SetCurrency(currency);

            sw.Stop();
            Trace.WriteLine($"PriceFile {Path.GetFileName(filepath)} loaded in {sw.Elapsed}");

            return pricefile;
        }

        private static PriceFile ImportFromExcel(string filePath)
        {
            Stopwatch sw = Stopwatch.StartNew();

            if (string.IsNullOrEmpty(filePath))
            {
                throw new InvalidDataException("File path cannot be empty!");
            }

            PriceFile priceFile = new PriceFile();
            using (Stream excelStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (XLWorkbook workBook = new XLWorkbook(excelStream))
            {

                //Process the whole First Worksheet
                var ws = workBook.Worksheet(1);
                IXLRow currentRow = ws.FirstRowUsed();

                // Skips label rows with text only in column A; e.g. a title in A1 with B1 empty is
                // skipped, and the first row with B filled (or A empty) holds the metadata in its
                // column B.
                while (!currentRow.Cell(1).IsEmpty() && currentRow.Cell(2).IsEmpty())
                {
                    currentRow = currentRow.RowBelow();
                }
                IXLAddress firstCell = ws.Row(currentRow.RowNumber()).FirstCell().Address;
                //Meta data
                string metadata = currentRow.Cell(2).GetString();

                priceFile = new PriceFile(metadata);

                // Starting the range at the metadata row makes that row the table header, so
                // DataRange begins below it; a sheet that already has a table is read through that
                // table instead.
                var table = ws.GetTableRange(firstCell);
                // Rows with an empty part number are skipped; an empty price cell is no price, as in
                // the tab-separated file, and a non-numeric price makes GetDouble throw and fails the
                // whole import.
                priceFile.PriceList = table.DataRange.Rows().Where(r => !string.IsNullOrEmpty(r.FirstCell().GetString())).Select(x => new PriceSKU
                {
                    PartNumber = x.Field(0).GetString(),
                    Description = x.Field(1).GetString(),
                    Price = x.Field(2).IsEmpty() ? (double?)null : x.Field(2).GetDouble()
                }).ToList();
            }

            // Only symbol and name are set here; the ISO code parsed from the metadata stays even
            // when nothing matches.
            var currency = GetCurrencies().FirstOrDefault(x => x.IsoSymbol == priceFile.Currency);
            if (currency != null)
            {
                priceFile.CurrencySymbol = currency.Symbol;
                priceFile.CurrencyEnglishName = currency.EnglishName;
            }

            Trace.WriteLine($"PriceFile {Path.GetFileName(filePath)} loaded in {sw.Elapsed}");
            return priceFile;
        }

        private static string GetMetaData(string filepath)
        {
            string result = string.Empty;
            using (var sr = new StreamReader(filepath))
            {
                // The first line is the header; metadata is the second field of the second line,
                // used only when that line has at least three tab fields.
                sr.ReadLine();
                string[] metadataLine = sr.ReadLine().Split('\t');
                if (metadataLine.Length >= 3)
                    result = metadataLine[1];
            }
            return result;
        }

        public static IEnumerable<Currency> GetCurrencies()
        {
            // Regions sharing a currency are grouped and the first one in culture order supplies
            // symbol and English name; the sequence is lazy and rebuilt on each enumeration.
            var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

            return cultures.Select(ci => ci.Name)
                .Distinct()
                .Select(id => new RegionInfo(id))
                .GroupBy(r => r.ISOCurrencySymbol)
                .Select(g => g.First())
                .Select(r => new Currency()
                {
                    IsoSymbol = r.ISOCurrencySymbol,
                    EnglishName = r.CurrencyEnglishName,
                    Symbol = r.CurrencySymbol
                });
        }

    }
}
