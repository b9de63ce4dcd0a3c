/*
 * Runs Data.ImportPriceFile against files written to disk: a worksheet whose header row sits under
 * a title row, a workbook exported from a DataTable with blank prices, a tab-separated basket
 * text, and files it must reject. The header's parenthesized list code supplies the country,
 * currency, list id, date and language the tests read back. Each test instance creates its own
 * temporary folder in a field initializer. Dispose deletes that folder recursively, and xUnit
 * disposes each instance after its test.
 */
using System;
using System.Data;
using System.IO;
using ClosedXML.Excel;
using VallaNo.Services.MyPRS;
using Xunit;

namespace VallaNo.Tests.Core
{
    public class PriceFileTests : IDisposable
    {
        /// <summary>
        /// Runs once per test instance, so tests never share files.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("prs").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private static PriceFile Import(string path) => VallaNo.Services.MyPRS.Data.ImportPriceFile(path);

        [Fact]
        public void WorkbookIsReadFromItsHeaderRow()
        {
            string path = Path.Combine(dir, "prices.xlsx");
            using (var wb = new XLWorkbook())
            {
                var ws = wb.Worksheets.Add("Prices");
                // Row 1 is only a title, so the import has to locate the header row (row 2) rather
                // than assume row 1.
                ws.Cell(1, 1).Value = "Customer price list";
                ws.Cell(2, 1).Value = "PN";
                // From the code NO-NOK-12-A-2020-1-31-EN the import reads country NO, currency
                // NOK, list id 12, date 2020-01-31 and language EN.
                ws.Cell(2, 2).Value = "Description (NO-NOK-12-A-2020-1-31-EN)";
                ws.Cell(2, 3).Value = "Price";
                ws.Cell(3, 1).Value = "R0Q81A";
                ws.Cell(3, 2).Value = "Array";
                ws.Cell(3, 3).Value = 1234.5;
                // This row has no part number and is skipped, so the list ends with 2 entries, not
                // 3.
                ws.Cell(4, 2).Value = "note without a part number";
                ws.Cell(5, 1).Value = "R0Q82A";
                ws.Cell(5, 2).Value = "Shelf";
                ws.Cell(5, 3).Value = 10;
                wb.SaveAs(path);
            }

            var file = Import(path);
            Assert.Equal(PriceFileType.MyPRS, file.FileType);
            Assert.Equal(("NO", "NOK", "12", "EN"), (file.Country, file.Currency, file.PriceListId, file.Language));
            Assert.Equal(new DateTime(2020, 1, 31), file.Date);
            Assert.Equal(2, file.PriceList.Count);
            Assert.Equal(1234.5, file.PriceDict["R0Q81A"].Price);
            Assert.Equal("Shelf", file.PriceDict["R0Q82A"].Description);
        }

        [Fact]
        public void FilledInTemplateIsReadWithItsEmptyPricesAsNoPrice()
        {
            // The template as the modules save it: an Excel table with an empty price column.
            string path = Path.Combine(dir, "template.xlsx");
            var table = new DataTable("SKUs");
            table.Columns.Add("Part Number", typeof(string));
            table.Columns.Add("Description", typeof(string));
            // AllowDBNull lets the rows below add null prices, which leaves the price cells empty
            // in the workbook.
            table.Columns.Add("Price", typeof(double)).AllowDBNull = true;
            table.Rows.Add("R0Q81A", "Array", null);
            table.Rows.Add("R0Q82A", "Shelf", null);
            table.ExportTableToExcel(path);
            using (var wb = new XLWorkbook(path))
            {
                // Row 1 holds the column names, so row 2, column 3 is the price of the first part,
                // R0Q81A.
                wb.Worksheet(1).Cell(2, 3).Value = 250;
                wb.Save();
            }

            var file = Import(path);
            Assert.Equal(250, file.PriceDict["R0Q81A"].Price);
            // An empty price cell imports as a null Price, not as zero.
            Assert.Null(file.PriceDict["R0Q82A"].Price);
        }

        [Fact]
        public void BasketFileKeepsTheRowsThatMap()
        {
            string path = Path.Combine(dir, "basket.txt");
            // The "PN Basket:" first line marks the basket format, and the second line carries the
            // list code in its parenthesized middle field. The "short" line has no tab-separated
            // fields and is dropped.
            File.WriteAllLines(path, new[]
            {
                "PN Basket:",
                "List\t(US-USD-7-B-2021-6-30-EN)\tx",
                "PN\tDescription\tPrice",
                "Q8H72A\tDrive\t99.5",
                "Q8H73A\tCable\t",
                "short",
            });

            var file = Import(path);
            Assert.Equal("USD", file.Currency);
            // The English currency name comes from the ISO code USD read out of the list code.
            Assert.Equal("US Dollar", file.CurrencyEnglishName);
            // Keys keep file order, and the dropped "short" line does not appear.
            Assert.Equal(new[] { "Q8H72A", "Q8H73A" }, file.PriceDict.Keys);
            Assert.Equal(99.5, file.PriceDict["Q8H72A"].Price);
            Assert.Null(file.PriceDict["Q8H73A"].Price);
        }

        [Fact]
        public void OtherFilesAndDuplicatePartsAreRejected()
        {
            string path = Path.Combine(dir, "list.csv");
            // The .csv extension is rejected: the outer Exception names the file, and the inner
            // one gives the reason.
            File.WriteAllText(path, "PN,Price\nA,1\n");
            var ex = Assert.Throws<Exception>(() => Import(path));
            Assert.Equal("File list.csv is not a valid price file.", ex.Message);
            Assert.Equal("unsupported file format", ex.InnerException.Message);

            // Part A appears twice, and the resulting ArgumentException reaches the caller wrapped
            // in the same plain Exception.
            File.WriteAllLines(path, new[] { "PN Basket:", "L\t(x)\ty", "A\ta\t1", "A\tb\t2" });
            Assert.IsType<ArgumentException>(Assert.Throws<Exception>(() => Import(path)).InnerException);
            // A missing file is also reported as a plain Exception.
            Assert.Throws<Exception>(() => Import(Path.Combine(dir, "missing.xlsx")));
        }
    }
}
