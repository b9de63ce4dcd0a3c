using ClosedXML.Excel;
using System.Data;
using System.Linq;

namespace VallaNo.Services.MyPRS
{
    public static class CloseXMLExtensions
    {
        public static IXLTable GetTableRange(this IXLWorksheet ws)
        {
            // Starts at the first cell of the first used row, so whatever that row holds becomes
            // the table's header row.
            IXLAddress firstCell = ws.FirstRowUsed().FirstCell().Address;
            IXLAddress lastCell = ws.LastCellUsed().Address;
            return ws.Range(firstCell, lastCell).RangeUsed().AsTable();
        }


        /// <summary>
        /// Variant used when header rows sit above the table; the range runs from the given address
        /// to the last used cell of the sheet. A sheet that holds a table already (the price template
        /// the modules save) is read through that table.
        /// </summary>
        public static IXLTable GetTableRange(this IXLWorksheet ws, IXLAddress startAddress)
        {
            if (ws.Tables.Any())
                return ws.Tables.First();
            IXLAddress lastCell = ws.LastCellUsed().Address;
            return ws.Range(startAddress, lastCell).RangeUsed().AsTable();
        }

        /// <summary>
        /// Writes the table as the single sheet of a new workbook, overwriting any file already at
        /// the path.
        /// </summary>
        public static void ExportTableToExcel(this DataTable table, string filePath)
        {
            using (var wb = new XLWorkbook())
            {
                wb.Worksheets.Add(table);
                wb.SaveAs(filePath);
            }
        }
    }
}
