/*
 * Checks that JsonDataProvider.getData turns JSON into a DataSet holding one table, whether the
 * JSON comes as inline text, a file or an HTTP address. Each test calls getData and then inspects
 * the columns, their types and the row values. The URL test starts a local one-shot HTTP server
 * before the call, because getData returns only after the data has been read.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Lanrelio.Reporting.Telerik.Extensions.Tests
{
    public class JsonDataProviderTests
    {
        [Fact]
        public void JsonTextGivesOneTableTypedByTheFirstRecord()
        {
            var ds = JsonDataProvider.getData("[{\"i\":1,\"d\":1.5,\"b\":true,\"s\":\"a\",\"n\":null,\"o\":{\"x\":1},\"a\":[1,2],\"when\":\"2020-01-02T03:04:05\"},"
                + "{\"i\":2,\"d\":2.5,\"b\":false,\"s\":\"b\",\"n\":\"c\",\"o\":{},\"a\":[],\"when\":\"2021-01-02\"}]");

            var dt = Assert.Single(ds.Tables.Cast<DataTable>());
            Assert.Equal(new[] { "i", "d", "b", "s", "n", "o", "a", "when" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Column types follow the first record: whole numbers become long, fractions double,
            // and true/false bool, while everything else, including null, objects and arrays,
            // becomes string.
            Assert.Equal(new[] { typeof(long), typeof(double), typeof(bool), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) }, dt.Columns.Cast<DataColumn>().Select(c => c.DataType));
            // Null becomes DBNull, nested objects and arrays keep their compact JSON text, and
            // date-like values stay as plain strings.
            Assert.Equal(new object[] { 1L, 1.5, true, "a", DBNull.Value, "{\"x\":1}", "[1,2]", "2020-01-02T03:04:05" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { 2L, 2.5, false, "b", "c", "{}", "[]", "2021-01-02" }, dt.Rows[1].ItemArray);

            // A lone object gives one row, and an empty array still gives one table, with zero
            // rows.
            Assert.Equal(1, JsonDataProvider.getData("{\"i\":1}").Tables[0].Rows.Count);
            var empty = Assert.Single(JsonDataProvider.getData("[]").Tables.Cast<DataTable>());
            Assert.Equal(0, empty.Rows.Count);
        }

        [Fact]
        public void FileIsReadFromTheBaseDirectory()
        {
            // The file goes into AppContext.BaseDirectory, so the relative name passed below is
            // found there and not in the working directory.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "records.json"), "[{\"id\":7},{\"id\":8}]");

            var dt = JsonDataProvider.getData("records.json", "FILE").Tables[0];

            Assert.Equal(new object[] { 7L, 8L }, new[] { dt.Rows[0]["id"], dt.Rows[1]["id"] });
        }

        [Fact]
        public async Task UrlIsReadWithAGetForJson()
        {
            // Binding to port 0 gets a free port from the system, which the HTTP listener then
            // takes over.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The server answers one request in the background and returns it, so its method and
            // Accept header can be checked once getData has finished.
            var served = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                var body = Encoding.UTF8.GetBytes("[{\"id\":7},{\"id\":8}]");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                return context.Request;
            });

            var dt = JsonDataProvider.getData($"http://127.0.0.1:{port}/data.json", "url").Tables[0];

            var request = await served;
            Assert.Equal("GET", request.HttpMethod);
            Assert.Equal("application/json", request.Headers["Accept"]);
            Assert.Equal(new object[] { 7L, 8L }, new[] { dt.Rows[0]["id"], dt.Rows[1]["id"] });
        }
    }
}
