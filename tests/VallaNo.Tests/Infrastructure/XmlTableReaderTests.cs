using System;
using ClosedXML.Excel;
using VallaNo.Infrastructure.Data;
using Xunit;

namespace VallaNo.Tests.Infrastructure
{
    public class XmlTableReaderTests
    {
        public enum Kind { Small, Large }

        private static XLWorkbook Workbook()
        {
            var workbook = new XLWorkbook();
            workbook.AddWorksheet("Notes").Cell(1, 1).Value = "ignored";
            var sheet = workbook.AddWorksheet("Items");
            object[][] rows =
            {
                new object[] { "Name", "Count", "Price", "Active", "Start", "Kind" },
                new object[] { "Alpha", 3, 1.5, true, new DateTime(2020, 1, 2), "Large" },
                new object[] { "Beta", "", "", "", "", "" },
            };
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    sheet.Cell(r + 1, c + 1).Value = XLCellValue.FromObject(rows[r][c]);
            return workbook;
        }

        [Fact]
        public void ReadsRowsByColumnName()
        {
            using (var reader = XmlTableReader.Create(Workbook(), "Items"))
            {
                Assert.True(reader.Read());
                Assert.Equal("Alpha", reader.GetString("Name"));
                Assert.Equal(3, reader.GetInt32("Count"));
                Assert.Equal(1.5, reader.GetDouble("Price", 0));
                Assert.True(reader.GetBoolean("Active", false));
                Assert.Equal(new DateTime(2020, 1, 2), reader.GetDateTime("Start"));
                Assert.Equal(Kind.Large, reader.GetEnum("Kind", Kind.Small));
                Assert.Equal("Alpha", reader.GetString(0));

                Assert.True(reader.Read());
                Assert.Equal(0, reader.GetInt32("Count"));
                Assert.Equal(7, reader.GetDouble("Price", 7));
                Assert.Equal(Kind.Small, reader.GetEnum("Kind", Kind.Small));
                Assert.False(reader.Read());
            }
        }

        [Fact]
        public void MissingColumnNeedsADefault()
        {
            using (var reader = XmlTableReader.Create(Workbook(), 2))
            {
                reader.Read();
                Assert.Equal(5, reader.GetDouble("Weight", 5));
                Assert.Equal(string.Empty, reader.GetString("Weight", true));
                Assert.Throws<ArgumentException>(() => reader.GetString("Weight"));
            }
        }
    }
}
