/*
 * Tests the add-in's helper routines against fixed inputs: turning a DataTable into XML that a
 * Visio recordset loads, parsing marker-event context strings, quoting formula strings, reading
 * and writing the URL in the settings file, checking and trimming server-list XML, finding the
 * add-in folder through the registry, and writing the error log. The settings file, registry key
 * and log are shared between tests. The module initializer in TestData points them at folders
 * under the test output, and the assembly turns off parallel runs, so each test may delete, lock
 * or rewrite them.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using cyreVex.ExceptionHandler;
using cyreVex.ServerDataAddIn;
using cyrevex_Framework;
using Microsoft.Win32;
using Xunit;
using Visio = Microsoft.Office.Interop.Visio;

namespace cyreVex.Tests
{
    public class UtilitiesTests
    {
        /// <summary>
        /// Settings.xml and the ErrorLog folder are read from here; ApplicationData resolves under
        /// the XDG_CONFIG_HOME folder set at load.
        /// </summary>
        static string SettingsFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Visio Add-In for System Center"); }
        }

        [Fact]
        public void DataTableReachesAVisioRecordsetAsAdoXml()
        {
            // The table name is passed on as the recordset name.
            DataTable table = new DataTable("SCOM-Computer-HealthState");
            table.Columns.Add("Name");
            table.Columns.Add("Count", typeof(int));
            table.Columns.Add("Last refresh");
            // A null in a text column must read back as an empty string.
            table.Rows.Add("db01", 3, null);
            // The ampersand and quotes must be escaped by the conversion for the XML to load, then
            // come back unchanged.
            table.Rows.Add("web01 & \"x\"", 4, "12/13/2026 10:00:00");

            Visio.DataRecordset recordset = new Visio.Application().Documents.Add("").DataRecordsets.AddFromXML(Utilities.ConvertAdoRecordsetToXML(table), 0, table.TableName);

            Assert.Equal(new[] { "Name", "Count", "Last refresh" }, recordset.DataColumns.Cast<Visio.DataColumn>().Select(c => c.Name));
            // Row IDs 1 and 2 are the rows in the order added; the int 4 reads back as "4".
            Assert.Equal(new object[] { "web01 & \"x\"", "4", "12/13/2026 10:00:00" }, recordset.GetRowData(2).Cast<object>().Select(Convert.ToString));
            Assert.Equal("", Convert.ToString(recordset.GetRowData(1).GetValue(2)));
        }

        [Fact]
        public void MarkerContextGivesItsPairs()
        {
            // Pairs split on '/' and are trimmed; "c" has no '=' and "d=x=y" has two, so both are
            // dropped and the count is 2.
            Hashtable pairs = Utilities.ParseMarkerEventContext(" a=1 / b=2/c/d=x=y");
            Assert.Equal(2, pairs.Count);
            Assert.Equal("1", pairs["a"]);
            Assert.Equal("2", pairs["b"]);
            // The empty segment before the leading '/' is skipped, and spaces inside a value are
            // kept.
            Assert.Equal("Addin Start", Utilities.ParseMarkerEventContext("/cmd=Addin Start")["cmd"]);
            Assert.Empty(Utilities.ParseMarkerEventContext(null));
        }

        [Fact]
        public void FormulaStringsRoundTrip()
        {
            // The text is wrapped in quotes and each inner quote doubled.
            string formula = Utilities.StringToFormulaForString("say \"hi\"");
            Assert.Equal("\"say \"\"hi\"\"\"", formula);
            Assert.Equal("say \"hi\"", Utilities.FormulaStringToString(formula));
            Assert.Equal("\"\"", Utilities.StringToFormulaForString(null));
            // Text that is not quoted is returned as it stands, and a lone quote gives an empty
            // string.
            Assert.Equal("11 in", Utilities.FormulaStringToString("11 in"));
            Assert.Equal("", Utilities.FormulaStringToString("\""));
        }

        [Fact]
        public void UrlIsReadAndWrittenOnlyInAnExistingSettingsFile()
        {
            string file = Path.Combine(SettingsFolder, "Settings.xml");
            // With no settings file, SetUrl must not create one and GetUrl gives "".
            File.Delete(file);
            cyreVexHelper.SetUrl("http://scom01/");
            Assert.False(File.Exists(file));
            Assert.Equal("", cyreVexHelper.GetUrl());

            Directory.CreateDirectory(SettingsFolder);
            // Two url elements: GetUrl gives the last one.
            File.WriteAllText(file, "<appSettings><url value='http://old/'/><url value='http://older/'/></appSettings>");
            Assert.Equal("http://older/", cyreVexHelper.GetUrl());
            cyreVexHelper.SetUrl("http://scom01/");
            Assert.Equal("http://scom01/", cyreVexHelper.GetUrl());
            File.Delete(file);
        }

        [Fact]
        public void ServerListIsValidatedAgainstItsSchema()
        {
            string shipped = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerList.xml"));
            Assert.True(new XMLHelper().ValidateXml(shipped));
            // va-servers carries name, not id, so the schema rejects it.
            Assert.False(new XMLHelper().ValidateXml("<cyreVex><va-servertype type='SCOM'><va-servers name='scom01'/></va-servertype></cyreVex>"));
        }

        [Fact]
        public void SavedFilterWithATypeWithoutServersAndAFieldWithoutAttributesGivesTheTickedEntries()
        {
            XmlDocument saved = new XmlDocument();
            saved.LoadXml("<cyreVex><va-servertype type='SCCM' IsSelected='True'><va-filter>" +
                "<va-field fieldname='PatchInfo' IsSelected='True' ServerType='SCCM' /></va-filter></va-servertype>" +
                "<va-servertype type='SCOM' IsSelected='True'><va-servers id='scom01' IsSelected='True' ServerType='SCOM' />" +
                "<va-servers id='scom02' IsSelected='False' ServerType='SCOM' /><va-filter>" +
                "<va-field fieldname='Alert' IsSelected='True' ServerType='SCOM'><va-filterattribute filtername='Computer' /></va-field>" +
                "</va-filter></va-servertype></cyreVex>");

            // Only entries ticked with IsSelected='True' are kept, except as the asserts below
            // allow.
            XmlDocument filter = new XMLHelper().GetFilterFromPersistedXML(saved);

            // A type with no va-servers still keeps its field.
            Assert.Empty(filter.SelectNodes("/cyreVex/va-servertype[@type='SCCM']/va-servers"));
            Assert.NotNull(filter.SelectSingleNode("/cyreVex/va-servertype[@type='SCCM']/va-filter/va-field[@fieldname='PatchInfo']"));
            // scom02 is dropped because it is ticked False.
            Assert.Equal(new[] { "scom01" }, filter.SelectNodes("/cyreVex/va-servertype[@type='SCOM']/va-servers/@id").Cast<XmlNode>().Select(n => n.Value));
            // An attribute with no IsSelected of its own is kept under its ticked field.
            Assert.Equal(new[] { "Computer" }, filter.SelectNodes("//va-field[@fieldname='Alert']/va-filterattribute/@filtername").Cast<XmlNode>().Select(n => n.Value));
        }

        [Fact]
        public void AddInFolderComesFromTheManifestWithOrWithoutItsSuffixOrElseFromTheBase()
        {
            const string key = "Software\\Microsoft\\Visio\\Addins\\cyreVex.ServerDataAddIn";
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Ends with a separator because AppPath returns the folder with one.
            string other = Path.Combine(Path.GetTempPath(), "addin") + Path.DirectorySeparatorChar;
            try
            {
                // Written without the "|vstolocal" suffix to check the plain form.
                using (RegistryKey addIn = Registry.CurrentUser.CreateSubKey(key))
                    addIn.SetValue("Manifest", other + "cyreVex.ServerDataAddIn.vsto");
                Assert.Equal(other, Utilities.AppPath());
                // With no key, AppPath falls back to the base directory.
                Registry.CurrentUser.DeleteSubKeyTree(key);
                Assert.Equal(folder, Utilities.AppPath());
            }
            finally
            {
                // Restores the initializer's value so later tests find the add-in folder.
                using (RegistryKey addIn = Registry.CurrentUser.CreateSubKey(key))
                    addIn.SetValue("Manifest", folder + "cyreVex.ServerDataAddIn.vsto|vstolocal");
            }
        }

        [Fact]
        public void ErrorLogWritesTheDaysFileAndTheEventLog()
        {
            // One file per day, named by day, short month name and four-digit year.
            string log = Path.Combine(SettingsFolder, "ErrorLog", DateTime.Now.ToString("ddMMMyyyy") + "-CyreVexException.log");
            // A fresh marker keeps this run's entries apart from earlier ones in the same day's
            // file and event log.
            string marker = Guid.NewGuid().ToString("N");

            ErrorLog.AddLogEntry(new InvalidOperationException("file " + marker), vaLogLocationEnum.File, true);
            string text = File.ReadAllText(log);
            Assert.Contains("Error Message     : file " + marker, text);
            Assert.Contains("Error Date        : " + DateTime.Now.ToShortDateString(), text);

            // A Critical custom exception goes to the event log only.
            ErrorLog.AddLogEntry(new vaCustomException("critical " + marker), MessageType.Critical, true);
            ErrorLog.AddLogEntry(new InvalidOperationException("both " + marker), vaLogLocationEnum.FileAndEventLog, true);
            text = File.ReadAllText(log);
            Assert.DoesNotContain("critical " + marker, text);
            Assert.Contains("both " + marker, text);
            // MONO_EVENTLOG_TYPE, set at load, keeps this log under the test folder.
            string[] events = new EventLog("Application").Entries.Cast<EventLogEntry>().Select(e => e.Message).ToArray();
            // The Critical entry's text is the message alone; the other entry only contains it.
            Assert.Contains("critical " + marker, events);
            Assert.Contains(events, e => e.Contains("both " + marker));
            Assert.DoesNotContain(events, e => e.Contains("file " + marker));
        }

        [Fact]
        public void ErrorLogPassesOverALockedFileQuietlyAndWritesOnceItIsFree()
        {
            string log = Path.Combine(SettingsFolder, "ErrorLog", DateTime.Now.ToString("ddMMMyyyy") + "-CyreVexException.log");
            string marker = Guid.NewGuid().ToString("N");
            // Written first so the file exists for FileMode.Open below.
            ErrorLog.AddLogEntry(new InvalidOperationException("before " + marker), vaLogLocationEnum.File, true);

            using (Dialogs dialogs = new Dialogs())
            {
                // FileShare.None keeps the logger from opening the file.
                using (new FileStream(log, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    ErrorLog.AddLogEntry(new InvalidOperationException("locked " + marker), vaLogLocationEnum.File, true);
                    ErrorLog.AddLogEntry(new vaCustomException("locked " + marker), vaLogLocationEnum.File, true);
                }
                // No message box showed for either failed write.
                Assert.Empty(dialogs.Messages);
            }
            ErrorLog.AddLogEntry(new InvalidOperationException("after " + marker), vaLogLocationEnum.File, true);
            string text = File.ReadAllText(log);
            // Entries made while locked are lost, not held and written later.
            Assert.DoesNotContain("locked " + marker, text);
            Assert.Contains("after " + marker, text);
        }
    }
}
