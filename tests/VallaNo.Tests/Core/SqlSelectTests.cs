using VallaNo.Data;
using Xunit;

namespace VallaNo.Tests.Core
{
    public class SqlSelectTests
    {
        // The inner select groups before it numbers the rows, so a page holds groups; the outer
        // select only picks the page and orders it.
        [Fact]
        public void PagedQueryGroupsBeforeNumberingTheRows()
        {
            var select = new SqlSelect("Orders", "Customer", "Customer", "COUNT(*) AS Total") { PageSize = 10, CurrentPage = 2, RowNumberOrderBy = "Customer" };
            select.GroupByColumns.Add("Customer");
            select.OuterSelectColumns.Add("Customer", "Total");
            Assert.Equal("WITH PagedQuery AS (SELECT Customer,COUNT(*) AS Total,ROW_NUMBER() OVER(ORDER BY Customer) AS RowNumber FROM Orders GROUP BY Customer ) " +
                "SELECT Customer,Total FROM PagedQuery WHERE (RowNumber >= 11 AND RowNumber < 21)ORDER BY Customer\n", select.ToString());
        }
    }
}
