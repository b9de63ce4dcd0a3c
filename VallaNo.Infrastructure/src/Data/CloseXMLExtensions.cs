/*
 * Extension methods that turn a ClosedXML worksheet into a table: the sheet's first existing table
 * if it has one, otherwise a table over the used cells.
 */
using ClosedXML.Excel;
using System;
using System.Linq;


namespace VallaNo.Infrastructure.Data
{
    public static class CloseXMLExtensions
    {
        public static IXLTable GetTableRange(this IXLWorksheet ws)
        {
            if (null != ws.Tables
                && ws.Tables.Any())
            {
                return ws.Tables.FirstOrDefault();
            }

            IXLAddress first = ws.FirstRowUsed().FirstCell().Address;
            IXLAddress last = ws.LastCellUsed().Address;

            // RangeUsed trims the span to the cells that hold data before it is wrapped as a
            // table.
            return ws.Range(first, last).RangeUsed().AsTable();
        }
        public static IXLTable GetTableRange( this IXLWorksheet ws, IXLAddress startAddress )
        {
            IXLAddress last = ws.LastCellUsed().Address;

            return ws.Range(startAddress, last).RangeUsed().AsTable();
        }

    }
}
