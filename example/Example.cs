#:project ../src/Lanrelio.Reporting.Telerik.Extensions.DataProvider/Lanrelio.Reporting.Telerik.Extensions.DataProvider.csproj
using System;
using System.Data;
using System.Linq;
using Lanrelio.Reporting.Telerik.Extensions;

// Does the report host's part: calls getData as a report's ObjectDataSource would, and prints what it gives.
var ds = JsonDataProvider.getData(args[0], args.Length > 1 ? args[1] : "string");
// Each table prints a header of column names with their types, then one line per row.
foreach (DataTable table in ds.Tables)
{
    Console.WriteLine(string.Join(" | ", table.Columns.Cast<DataColumn>().Select(c => $"{c.ColumnName} ({c.DataType.Name})")));
    foreach (DataRow row in table.Rows)
    {
        // DBNull cells print as empty fields.
        Console.WriteLine(string.Join(" | ", row.ItemArray));
    }
}
