/*
 * Checks ServerFactory and ConfigReader against the config files in the test output folder.
 * TestData builds the filters: server types, their servers, and field specs of the form
 * Name:Column,Column. CreateData turns a filter into a DataSet with one table per field. Rejected
 * filters surface as vaCustomException, with BusinessValidation true for the filter checks and
 * false when the config file is missing.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using cyreVex.ExceptionHandler;
using cyreVex.Framework;
using Xunit;

namespace cyreVex.Tests
{
    public class ProvidersTests
    {
        /// <summary>
        /// Field specs: the text before the colon names the field, and the rest lists its columns.
        /// SCOM tables are not named after the field: Alert, Computers and DiscoveredInventory come
        /// back as SCOM-Computer-Alert, SCOM-Computer-HealthState and SCOM-Discovery.
        /// </summary>
        const string Alert = "Alert:Computer,Alert Name,Resolution State,Maintenance Mode,Time Raised,Time To Resolve,Last refresh";
        const string Computers = "Computers:Name,Health State,In Maintenance Mode,Is Managed,Management Group,Last refresh";
        const string DiscoveredInventory = "DiscoveredInventory:Server,State,Name,DisplayName,Last refresh";
        static readonly string[] ScomServers = { "scom01", "scom02" };

        static DataSet CreateData(XmlDocument filter)
        {
            return new ServerFactory(filter).CreateData();
        }

        /// <summary>
        /// Sorted text values, so the order in which the servers return rows does not matter.
        /// </summary>
        static string[] Column(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => r[column].ToString()).OrderBy(v => v).ToArray();
        }

        [Fact]
        public void ScomDataHoldsEveryServersRowsOnce()
        {
            DataSet ds = CreateData(TestData.Filter(TestData.ServerType("SCOM", ScomServers, Alert, Computers, DiscoveredInventory)));

            // Rows from both servers are merged: each computer appears once and keeps the
            // management group of the server that reported it.
            DataTable computers = ds.Tables["SCOM-Computer-HealthState"];
            Assert.Equal(new[] { "app01.west.contoso.local", "db01.east.contoso.local", "mail01.west.contoso.local", "web01.east.contoso.local" }, Column(computers, "Name"));
            DataRow db01 = computers.Select("Name = 'db01.east.contoso.local'").Single();
            Assert.Equal("Error", db01["Health State"]);
            Assert.Equal("MG-East", db01["Management Group"]);
            Assert.Equal("MG-West", computers.Select("Name = 'app01.west.contoso.local'").Single()["Management Group"]);

            DataTable alerts = ds.Tables["SCOM-Computer-Alert"];
            // db01 has two alerts. web01's resolved alert shows a 90-minute Time To Resolve as
            // TimeSpan text, while app01's open alert holds DBNull.
            Assert.Equal(new[] { "app01", "db01", "db01", "web01" }, Column(alerts, "Computer"));
            DataRow resolved = alerts.Select("Computer = 'web01'").Single();
            Assert.Equal("IIS application pool stopped", resolved["Alert Name"]);
            Assert.Equal(TimeSpan.FromMinutes(90).ToString(), resolved["Time To Resolve"]);
            Assert.Equal(DBNull.Value, alerts.Select("Computer = 'app01'").Single()["Time To Resolve"]);
            Assert.True(alerts.Columns.Contains("Last refresh"));

            DataTable discoveries = ds.Tables["SCOM-Discovery"];
            Assert.Equal(new[] { "MG-East", "MG-West" }, Column(discoveries, "Server"));
            Assert.Equal(new[] { "Windows Computer Discovery", "Windows Server Discovery" }, Column(discoveries, "DisplayName"));
            Assert.True(discoveries.Columns.Contains("Last refresh"));
        }

        [Fact]
        public void ScomFieldsComeFromTheScomConfig()
        {
            XmlDocument schema = new XmlDocument();
            // GetFieldsData returns the SCOM config file's content. Both sides are loaded into
            // XmlDocument before comparing, so they are compared the same way.
            schema.LoadXml(new ServerFactory().GetFieldsData("SCOM"));
            XmlDocument shipped = new XmlDocument();
            shipped.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SCOMConfig.xml"));
            Assert.Equal(shipped.OuterXml, schema.OuterXml);
            Assert.Equal(3, schema.SelectNodes("/configuration/va-servertype[@type='SCOM']/va-field").Count);
        }

        [Theory]
        [InlineData(new string[0], "No fields are Selected.")]
        [InlineData(new[] { "Printers:Name" }, "Not Supported by current version of SCOM.")]
        [InlineData(new[] { "Alert:Computer,Colour" }, "Not Supported by current version of SCOM.")]
        public void ScomChecksRejectTheFilter(string[] fields, string message)
        {
            vaCustomException ex = Assert.Throws<vaCustomException>(() => CreateData(TestData.Filter(TestData.ServerType("SCOM", ScomServers, fields))));
            Assert.Equal(message, ex.CustomMessage);
            Assert.True(ex.BusinessValidation);
        }

        [Fact]
        public void ScomServerThatRefusesGivesConnectionMessage()
        {
            // An unknown SCOM server gets the connection message inside the generic "Error
            // Ocurred:-" wrapper.
            vaCustomException ex = Assert.Throws<vaCustomException>(() => CreateData(TestData.Filter(TestData.ServerType("SCOM", new[] { "scom99" }, Computers))));
            Assert.StartsWith("Error Ocurred:- Connection cannot be established with SCOM Server.", ex.CustomMessage);
        }

        [Fact]
        public void ScomConfigMissingGivesCustomException()
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SCOMConfig.xml");
            // Moves the config aside to make it missing. The finally block moves it back even if
            // the assertion fails.
            File.Move(config, config + ".away");
            try
            {
                vaCustomException ex = Assert.Throws<vaCustomException>(() => CreateData(TestData.Filter(TestData.ServerType("SCOM", ScomServers, Computers))));
                Assert.Contains("SCOMConfig.xml", ex.CustomMessage);
                Assert.False(ex.BusinessValidation);
            }
            finally
            {
                File.Move(config + ".away", config);
            }
        }

        [Fact]
        public void SccmDataThroughServerFactory()
        {
            // SCCM table names are SCCM- followed by the upper-cased field name, e.g. Computers
            // becomes SCCM-COMPUTERS, and columns keep the order given in the spec.
            DataSet ds = CreateData(TestData.Filter(TestData.ServerType("SCCM", new[] { "sccm01" }, "Computers:Name,Operating System,Last refresh", "PatchInfo:Name,Status")));

            Assert.Equal(new[] { "ws-101", "ws-102" }, Column(ds.Tables["SCCM-COMPUTERS"], "Name"));
            Assert.Equal(new[] { "Name", "Operating System", "Last refresh" }, ds.Tables["SCCM-COMPUTERS"].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("Required", ds.Tables["SCCM-PATCHINFO"].Select("Name = 'ws-102'").Single()["Status"]);
            Assert.Contains("PatchInfo", new ServerFactory().GetFieldsData("SCCM"));
        }

        [Fact]
        public void UnknownSccmServerGivesCustomException()
        {
            vaCustomException ex = Assert.Throws<vaCustomException>(() => CreateData(TestData.Filter(TestData.ServerType("SCCM", new[] { "sccm99" }, "Computers:Name"))));
            Assert.Contains("sccm99", ex.CustomMessage);
        }

        [Fact]
        public void ConfigReaderReadsTheServerList()
        {
            ConfigReader reader = new ConfigReader();
            XmlDocument list = new XmlDocument();
            list.LoadXml(reader.GetDefaultServerFilterXML());
            XmlDocument shipped = new XmlDocument();
            shipped.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerList.xml"));
            Assert.Equal(shipped.OuterXml, list.OuterXml);

            // GetServerInfo returns the type once per listed server: two SCOM servers and one SCCM
            // server give SCOM, SCOM, SCCM.
            ArrayList types = reader.GetServerInfo(TestData.Filter(TestData.ServerType("SCOM", ScomServers), TestData.ServerType("SCCM", new[] { "sccm01" })));
            Assert.Equal(new object[] { "SCOM", "SCOM", "SCCM" }, types.ToArray());
        }
    }
}
