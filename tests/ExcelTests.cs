/*
 * Reads a sample workbook and a CSV through DAL's file methods. An empty sheet name means the
 * first sheet, and the first row becomes the column names. Failures come back as text in message,
 * not as exceptions. Sheets are listed in workbook order, and a CSV gives a single sheet.
 */
using System.IO;
using Xunit;

namespace JuxtapposeFREE.Tests
{
    public class ExcelTests
    {
        private readonly DAL dal = new DAL();
        private string message = "";

        [Fact]
        public void ReadsNamedSheetOrFirstSheetWithHeaderRow()
        {
            // The relative path resolves against the working directory of the test run.
            var cities = dal.Get_Excel_DT("data/sample.xlsx", "Cities", ref message);
            Assert.Equal("", message);
            Assert.Equal("city", cities.Columns[0].ColumnName);
            Assert.Equal(3, cities.Rows.Count);
            // Rows[1] is the second data row, because the header row became column names instead
            // of a row.
            Assert.Equal("Porto", cities.Rows[1]["city"]);

            var people = dal.Get_Excel_DT("data/sample.xlsx", "", ref message);
            Assert.Equal(new[] { "id", "name" }, new[] { people.Columns[0].ColumnName, people.Columns[1].ColumnName });
            Assert.Equal("Bob", people.Rows[1]["name"]);
        }

        [Fact]
        public void ReadsCsvWithHeaderRow()
        {
            var table = dal.Get_Excel_DT("data/sample.csv", "", ref message);
            Assert.Equal("", message);
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("Cid", table.Rows[2]["name"]);
        }

        [Fact]
        public void RefusesFileOver52MBAndReportsMissingFile()
        {
            string big = Path.GetTempFileName();
            // The content is all zero bytes, so only the length matters here. The refusal returns
            // an empty table, not null, and puts "size" in message.
            File.WriteAllBytes(big, new byte[5200001]);
            Assert.Equal(0, dal.Get_Excel_DT(big, "", ref message).Rows.Count);
            Assert.Equal("size", message);
            File.Delete(big);

            // A missing file gives an error whose text names the file. The returned table is not
            // checked.
            dal.Get_Excel_DT("data/missing.xlsx", "", ref message);
            Assert.Contains("missing.xlsx", message);
        }

        [Fact]
        public void ListsSheetsOfExcelAndCsv()
        {
            Assert.Equal(new[] { "People", "Cities" }, dal.Get_Excel_Tabs("data/sample.xlsx", ref message));
            Assert.Equal("", message);
            Assert.Single(dal.Get_Excel_Tabs("data/sample.csv", ref message));
            Assert.Equal("", message);
        }
    }
}
