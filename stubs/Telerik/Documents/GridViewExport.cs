// Stand-in for the Telerik RadGridView export members, written for this project: the grid's visible
// columns and items are written to XLSX through DocumentFormat.OpenXml, and to PDF as a table of
// the flow document model.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Data;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Telerik.Windows.Documents.Flow.FormatProviders.Pdf;
using Telerik.Windows.Documents.Flow.Model;

namespace Telerik.Windows.Controls
{
    public class GridViewDocumentExportOptions
    {
        public bool ExportDefaultStyles { get; set; }
        public bool ShowColumnHeaders { get; set; } = true;
        public bool ShowColumnFooters { get; set; }
        public bool AutoFitColumnsWidth { get; set; }
        public IList<GridViewColumn> ExcludedColumns { get; } = new List<GridViewColumn>();
    }

    public partial class RadGridView
    {
        /// <summary>
        /// Of the options, this stub reads only ShowColumnHeaders and ExcludedColumns.
        /// ExportDefaultStyles, ShowColumnFooters and AutoFitColumnsWidth change nothing here,
        /// whereas Telerik's export applies the grid's styles, writes column footers and fits
        /// column widths when they are set.
        /// </summary>
        public void ExportToXlsx(Stream stream, GridViewDocumentExportOptions options)
            => GridViewExport.WriteXlsx(GridViewExport.GetRows(this, options), stream);

        public void ExportToPdf(Stream stream, GridViewDocumentExportOptions options)
        {
            var document = new RadFlowDocument();
            var table = document.Sections.AddSection().Blocks.AddTable();
            foreach (var values in GridViewExport.GetRows(this, options))
            {
                var row = table.Rows.AddTableRow();
                foreach (var value in values) row.Cells.AddTableCell().Blocks.AddParagraph().Inlines.AddRun(value);
            }
            new PdfFormatProvider().Export(document, stream);
        }
    }

    internal static class GridViewExport
    {
        /// <summary>Header texts (unless turned off), then the text of each item's bound members.</summary>
        internal static List<string[]> GetRows(RadGridView grid, GridViewDocumentExportOptions options)
        {
            var columns = grid.Columns.OfType<GridViewColumn>()
                .Where(c => c.IsVisible && (options == null || !options.ExcludedColumns.Contains(c))).ToList();
            var rows = new List<string[]>();
            if (options?.ShowColumnHeaders ?? true) rows.Add(columns.Select(c => c.Header?.ToString() ?? string.Empty).ToArray());
            foreach (var item in grid.Items.Cast<object>().Where(i => i != CollectionView.NewItemPlaceholder))
            {
                rows.Add(columns.Select(c => Format(Value(item, ((c as GridViewBoundColumnBase)?.DataMemberBinding as Binding)?.Path?.Path))).ToArray());
            }
            return rows;
        }

        private static object Value(object item, string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            foreach (var name in path.Split('.'))
            {
                if (item == null) return null;
                item = item.GetType().GetProperty(name)?.GetValue(item, null);
            }
            return item;
        }

        private static string Format(object value) => System.Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;

        /// <summary>One worksheet; texts that read as numbers are written as numbers.</summary>
        internal static void WriteXlsx(IEnumerable<string[]> rows, Stream stream)
        {
            using (var package = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
            {
                var workbook = package.AddWorkbookPart();
                workbook.Workbook = new Workbook();
                var sheetPart = workbook.AddNewPart<WorksheetPart>();
                var data = new SheetData();
                foreach (var values in rows)
                {
                    var row = new Row();
                    foreach (var value in values)
                    {
                        row.Append(double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var number)
                            ? new Cell { CellValue = new CellValue(number), DataType = CellValues.Number }
                            : new Cell { InlineString = new InlineString(new Text(value)), DataType = CellValues.InlineString });
                    }
                    data.Append(row);
                }
                sheetPart.Worksheet = new Worksheet(data);
                workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheetPart), SheetId = 1, Name = "Sheet1" }));
            }
        }
    }
}
