/*
 * Runs the retail provider against two local SQL Server processes that all tests share through an
 * xUnit class fixture. RetailServers starts one process per store data folder, each on a free
 * loopback port, and waits until each accepts connections. It exposes their ids as localhost,port
 * for the filter. The tests build a RETAIL filter with TestData and check the merged DataSet, the
 * field schema read from RetailConfig.xml, and the exceptions for unknown fields and for a server
 * that does not answer.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using cyreVex.ExceptionHandler;
using cyreVex.Framework;
using Xunit;

namespace cyreVex.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in twice, one store each, on free ports.
    /// </summary>
    public sealed class RetailServers : IDisposable
    {
        readonly Process[] servers;
        public readonly string[] Ids;

        public RetailServers()
        {
            // The build configuration is taken from the name of the folder above the base
            // directory, so the server executable is looked up in the matching bin folder.
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            string exe = Path.Combine(TestData.Root, "stubs", "SqlServer", "bin", configuration, "net48", "SqlServerStub.exe");
            servers = new[] { "store1", "store2" }.Select(store =>
            {
                int port = FreePort();
                // Each process is started under mono with its port and store folder as arguments.
                // Output is redirected and read asynchronously with an empty handler so the output
                // pipe keeps draining.
                Process p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + Path.Combine(TestData.Root, "stubs", "data", "retail", store) + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
                p.OutputDataReceived += (s, e) => { };
                p.BeginOutputReadLine();
                WaitForPort(port);
                // Arguments is overwritten with the bare port so the Ids line can read it back.
                // Changing StartInfo after Start does not affect the running process.
                p.StartInfo.Arguments = port.ToString();
                return p;
            }).ToArray();
            Ids = servers.Select(p => "localhost," + p.StartInfo.Arguments).ToArray();
        }

        /// <summary>
        /// Listening on port 0 lets the system pick a free loopback port. The listener is stopped
        /// before returning, so the port is free again.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static void WaitForPort(int port)
        {
            // Tries to connect up to 100 times, 100 ms apart, about ten seconds in all. If the
            // port never opens, it returns without error and the first query fails instead.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // Kills each started server when the fixture is disposed, after all tests in the class
            // have run.
            foreach (Process p in servers)
                p.Kill();
        }
    }

    public class RetailTests : IClassFixture<RetailServers>
    {
        readonly RetailServers stores;

        public RetailTests(RetailServers stores)
        {
            this.stores = stores;
        }

        static DataSet CreateData(string[] servers, params string[] fields)
        {
            return new ServerFactory(TestData.Filter(TestData.ServerType("RETAIL", servers, fields))).CreateData();
        }

        [Fact]
        public void RetailDataHoldsBothStoresRows()
        {
            DataSet ds = CreateData(stores.Ids, "Sales:Store,Item,Last refresh", "Inventory:Item,OnHand");

            DataTable sales = ds.Tables["Sales"];
            Assert.Equal(new[] { "Store", "Item", "Last refresh" }, sales.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Sales rows from both stores are merged: three from Store1 and two from Store2.
            // Inventory has seven rows in all.
            Assert.Equal(new[] { "Store1", "Store1", "Store1", "Store2", "Store2" }, sales.Rows.Cast<DataRow>().Select(r => r["Store"]).OrderBy(v => v));
            DataTable inventory = ds.Tables["Inventory"];
            Assert.Equal(new[] { "Item", "OnHand" }, inventory.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("48", inventory.Select("Item = 'Coffee beans 1kg'").Single()["OnHand"]);
            Assert.Equal(7, inventory.Rows.Count);
        }

        [Fact]
        public void RetailFieldsComeFromTheRetailConfig()
        {
            XmlDocument schema = new XmlDocument();
            schema.LoadXml(new ServerFactory().GetFieldsData("RETAIL"));
            // The RETAIL schema lists Sales and Inventory in that order, with four filter
            // attributes under Sales. With RetailConfig.xml moved aside, the exception message
            // names that file.
            Assert.Equal(new[] { "Sales", "Inventory" }, schema.SelectNodes("/configuration/va-servertype[@type='RETAIL']/va-field/@fieldname").Cast<XmlNode>().Select(n => n.Value));
            Assert.Equal(4, schema.SelectNodes("//va-field[@fieldname='Sales']/va-filterattribute").Count);

            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RetailConfig.xml");
            File.Move(config, config + ".away");
            try
            {
                vaCustomException ex = Assert.Throws<vaCustomException>(() => new ServerFactory().GetFieldsData("RETAIL"));
                Assert.Contains("RetailConfig.xml", ex.CustomMessage);
            }
            finally
            {
                File.Move(config + ".away", config);
            }
        }

        [Theory]
        [InlineData("Payroll:Store")]
        [InlineData("Sales:Store,Margin")]
        public void RetailChecksRejectTheFilter(string field)
        {
            vaCustomException ex = Assert.Throws<vaCustomException>(() => CreateData(stores.Ids, field));
            // An unknown field and an unknown column under Sales both give the same fixed message.
            Assert.Equal("Not Supported by current version of Retail.", ex.CustomMessage);
        }

        [Fact]
        public void RetailServerThatDoesNotAnswerGivesCustomException()
        {
            // A port that FreePort has just released is used as the server, so the connection is
            // expected to fail, and the exception is not a business validation.
            vaCustomException ex = Assert.Throws<vaCustomException>(() => CreateData(new[] { "localhost," + RetailServers.FreePort() }, "Sales:Store"));
            Assert.False(ex.BusinessValidation);
        }
    }
}
