/*
 * The constructor snapshots the header names and data rows of the worksheet's table once, and Read
 * moves a cursor over that snapshot. Each getter resolves a column name through the
 * case-insensitive header map, fetches the cell in the current row and converts it. Getters
 * without a default go through Get, which throws for a missing column and lets conversion errors
 * escape. Getters with a default go through TryGet, which turns a missing column, a
 * FormatException or an ArgumentException into that default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;

namespace VallaNo.Infrastructure.Data
{
    /// <summary>
    /// Reads a worksheet's table row by row, like a data reader: the first row names the columns,
    /// Read moves to the next data row, and the getters take a column name (or index). An empty
    /// cell gives the default value; a column the sheet lacks is an error unless a default is given.
    /// </summary>
    public sealed class XmlTableReader : IDisposable
    {
        private readonly Dictionary<string, int> _columns;
        private readonly List<IXLRangeRow> _rows;
        /// <summary>
        /// The cursor starts before the first row, so Read must be called before any getter, and
        /// the getters index _rows with it directly.
        /// </summary>
        private int _index = -1;

        private XmlTableReader(IXLWorksheet worksheet)
        {
            var table = worksheet.GetTableRange();
            _columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            int column = 0;
            foreach (var cell in table.HeadersRow().Cells())
            {
                var name = cell.GetString().Trim();
                // Blank headers are skipped and a repeated name keeps its first position, but
                // column still advances so that indexes match cell positions; headers A, blank, A,
                // B map A to 0 and B to 3.
                if (name.Length > 0 && !_columns.ContainsKey(name)) _columns.Add(name, column);
                column++;
            }
            // When DataRange is null the row list is empty, and the first Read returns false.
            _rows = table.DataRange?.Rows().Cast<IXLRangeRow>().ToList() ?? new List<IXLRangeRow>();
        }

        public static XmlTableReader Create(XLWorkbook workbook, string sheetName) => new XmlTableReader(workbook.Worksheet(sheetName));

        /// <summary>The sheet at the given position, counting from 1.</summary>
        public static XmlTableReader Create(XLWorkbook workbook, int index) => new XmlTableReader(workbook.Worksheet(index));

        /// <summary>
        /// Once this returns false, _index equals _rows.Count, and a getter called afterwards fails
        /// on the list index.
        /// </summary>
        public bool Read() => ++_index < _rows.Count;

        public string GetString(int column) => Cell(column).GetString();

        /// <summary>With optional, a column the sheet lacks reads as an empty string.</summary>
        public string GetString(string column, bool optional = false)
            => _columns.ContainsKey(column) || !optional ? Cell(column).GetString() : string.Empty;

        /// <summary>
        /// The casts truncate toward zero: 2.9 gives 2 and -2.9 gives -2.
        /// </summary>
        public int GetInt32(string column) => (int)GetDouble(column);
        public int GetInt32(string column, int defaultValue) => (int)GetDouble(column, defaultValue);
        public long GetInt64(string column) => (long)GetDouble(column);
        public long GetInt64(string column, long defaultValue) => (long)GetDouble(column, defaultValue);
        public uint GetUInt32(string column, uint defaultValue) => (uint)GetDouble(column, defaultValue);

        public double GetDouble(string column) => Get(column, Double, 0d);
        public double GetDouble(string column, double defaultValue) => TryGet(column, Double, defaultValue);

        public bool GetBoolean(string column, bool defaultValue) => TryGet(column, Boolean, defaultValue);

        public DateTime GetDateTime(string column) => Get(column, Date, default(DateTime));
        public DateTime GetDateTime(string column, DateTime defaultValue) => TryGet(column, Date, defaultValue);

        public T GetEnum<T>(string column) where T : struct => Get(column, v => (T)Enum.Parse(typeof(T), v.ToString().Trim(), true), default(T));
        public T GetEnum<T>(string column, T defaultValue) where T : struct
            => TryGet(column, v => (T)Enum.Parse(typeof(T), v.ToString().Trim(), true), defaultValue);

        public void Dispose()
        {
            // With the rows cleared, any later Read returns false.
            _rows.Clear();
        }

        /// <summary>
        /// Positions here are zero-based; the added 1 matches the sheet's one-based cell numbering.
        /// </summary>
        private IXLCell Cell(int column) => _rows[_index].Cell(column + 1);

        private IXLCell Cell(string column)
        {
            if (!_columns.TryGetValue(column, out int index))
            {
                throw new ArgumentException($"The sheet has no column '{column}'.", nameof(column));
            }
            return Cell(index);
        }

        private T Get<T>(string column, Func<XLCellValue, T> convert, T emptyValue)
        {
            var value = Cell(column).Value;
            // Text that is only whitespace also counts as empty, so "  " returns emptyValue
            // instead of reaching the converter.
            return value.IsBlank || (value.IsText && value.GetText().Trim().Length == 0) ? emptyValue : convert(value);
        }

        private T TryGet<T>(string column, Func<XLCellValue, T> convert, T defaultValue)
        {
            // The missing column is checked up front, and ArgumentException is caught below as
            // well, because Enum.Parse throws it for an unknown name, which then also yields the
            // default.
            if (!_columns.ContainsKey(column)) return defaultValue;
            try
            {
                return Get(column, convert, defaultValue);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (ArgumentException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Booleans become 1 or 0 and dates become their OLE Automation serial. Other text is
        /// parsed with the invariant culture and NumberStyles.Any, so "1,234.5" reads as 1234.5.
        /// </summary>
        private static double Double(XLCellValue value)
            => value.IsNumber ? value.GetNumber()
             : value.IsBoolean ? (value.GetBoolean() ? 1 : 0)
             : value.IsDateTime ? value.GetDateTime().ToOADate()
             : double.Parse(value.ToString().Trim(), NumberStyles.Any, CultureInfo.InvariantCulture);

        private static bool Boolean(XLCellValue value)
        {
            if (value.IsBoolean) return value.GetBoolean();
            if (value.IsNumber) return value.GetNumber() != 0;
            var text = value.ToString().Trim();
            // Any other text, such as "no" or "0", gives false instead of an error.
            return text == "1" || text.Equals("yes", StringComparison.OrdinalIgnoreCase) || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Numbers are read as OLE Automation date serials; text is parsed with the invariant
        /// culture.
        /// </summary>
        private static DateTime Date(XLCellValue value)
            => value.IsDateTime ? value.GetDateTime()
             : value.IsNumber ? DateTime.FromOADate(value.GetNumber())
             : DateTime.Parse(value.ToString().Trim(), CultureInfo.InvariantCulture);
    }
}
