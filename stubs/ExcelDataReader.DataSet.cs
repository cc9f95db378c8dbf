// Stand-in for the NuGet package ExcelDataReader.DataSet, which is not served here: AsDataSet and its two
// configuration classes, reading through the served ExcelDataReader. One DataTable per sheet, named after the
// sheet; with UseHeaderRow the first row gives the column names.
using System;
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataSetConfiguration
    {
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public class ExcelDataTableConfiguration
    {
        public bool UseHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration)
        {
            DataSet result = new DataSet();
            do
            {
                ExcelDataTableConfiguration tableConfiguration = configuration.ConfigureDataTable == null
                    ? new ExcelDataTableConfiguration() : configuration.ConfigureDataTable(reader);
                DataTable table = new DataTable(reader.Name);
                bool headerRow = tableConfiguration.UseHeaderRow;
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int column = 0; column < values.Length; column++) { values[column] = reader.GetValue(column); }
                    if (table.Columns.Count == 0)
                    {
                        for (int column = 0; column < values.Length; column++)
                        {
                            // A repeated header name throws here, unlike ExcelDataReader.DataSet,
                            // which makes the name unique with a numbered suffix.
                            table.Columns.Add(headerRow ? Convert.ToString(values[column]) : "", typeof(object));
                        }
                        if (headerRow) { continue; }
                    }
                    table.Rows.Add(values);
                }
                result.Tables.Add(table);
            } while (reader.NextResult());
            return result;
        }
    }
}
