/*
 * Drives the add-in end to end through a VisioSession. Each test opens a drawing and clicks ribbon
 * buttons by id or old-style menu buttons by caption. A Dialogs scope answers the forms and
 * message boxes that appear. The test then checks documents, recordsets, pages, settings, or the
 * Messages and Forms that Dialogs collected. SelectScom is the common first step, because the data
 * commands answer with a SelectFilter message until a filter has been saved. The tests that
 * rewrite ServerList.xml, repoint SCOM_DATA_DIR, move the help file or save the refresh interval
 * put them back in finally blocks, so later tests start from the same files and settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using cyreVex.ServerDataAddIn;
using Microsoft.Office.Interop.Visio;
using Xunit;
using Office = Microsoft.Office.Core;
using Settings = cyreVex.ServerDataAddIn.Properties.Settings;

namespace cyreVex.Tests
{
    /// <summary>
    /// What the add-in does, run through its ribbon, menu and document events in the Visio stand-in.
    /// </summary>
    public class AddInTests
    {
        /// <summary>
        /// Kept in ascending order, so tests can compare it directly against recordset or page
        /// names after sorting them with OrderBy.
        /// </summary>
        static readonly string[] ScomTables = { "SCOM-Computer-Alert", "SCOM-Computer-HealthState", "SCOM-Discovery" };

        /// <summary>
        /// Select Data with the SCOM type ticked (its servers, fields and attributes with it).
        /// </summary>
        static Dialogs SelectScom(VisioSession visio)
        {
            // Single throws unless exactly one top-level node reads SCOM, so a renamed or repeated
            // type fails here rather than in a later assertion.
            Dialogs dialogs = new Dialogs(form =>
            {
                Dialogs.Find<TreeView>(form, "tvFilter").Nodes.Cast<TreeNode>().Single(n => n.Text == "SCOM").Checked = true;
                Dialogs.Click(form, "btnFinish");
            });
            // The scope is disposed right after the click, but the same object is returned, so
            // callers can still read the Messages it gathered, such as the filter-set notice.
            using (dialogs)
                visio.Click("btnSelectData");
            return dialogs;
        }

        /// <summary>
        /// Reads one column from each row of a recordset as text, in the order GetDataRowIDs
        /// returns the IDs. Callers sort the result unless they depend on the first row.
        /// </summary>
        static string[] Column(DataRecordset recordset, int column)
        {
            return recordset.GetDataRowIDs("").Cast<int>().Select(id => Convert.ToString(recordset.GetRowData(id).GetValue(column))).ToArray();
        }

        [Fact]
        public void StartRegistersTheRibbonForTemplateDrawingsOnly()
        {
            Microsoft.Office.Interop.Visio.Application app = new Microsoft.Office.Interop.Visio.Application();
            // The template document is opened before Start, so the first two assertions show that
            // a drawing already open when the add-in starts also gets the ribbon and its label.
            Document open = app.Documents.AddEx(VisioSession.AddInFolder + "TemplateSCOM.vst", VisMeasurementSystem.visMSDefault, 0, 0);
            ThisAddIn addIn = new ThisAddIn();
            addIn.Start(app);
            Assert.IsType<Ribbon>(app.GetRegisteredRibbon(open));
            Assert.Equal("System Center", app.GetRegisteredRibbonLabel(open));

            // Drawings made from the template after Start are registered too, while a document
            // added without a template gets no ribbon at all.
            Document drawing = app.Documents.AddEx(VisioSession.AddInFolder + "TemplateSCOM.vst", VisMeasurementSystem.visMSDefault, 0, 0);
            Document blank = app.Documents.Add("");
            Assert.NotNull(app.GetRegisteredRibbon(drawing));
            Assert.Null(app.GetRegisteredRibbon(blank));
            // The UI for the drawing ribbon type must declare the toggle that the auto-refresh
            // test later drives by this same id.
            string ui = ((Office.IRibbonExtensibility)app.GetRegisteredRibbon(drawing)).GetCustomUI("Microsoft.Visio.Drawing");
            Assert.Contains("id=\"btnAutoRefresh\"", ui);

            // Closing a drawing removes its registration.
            drawing.Close();
            Assert.Null(app.GetRegisteredRibbon(drawing));
            app.Quit();
            addIn.Stop();
        }

        [Fact]
        public void ConfigureEditsTheServerList()
        {
            // The server list is a shared file. Its shipped text is read first so the finally
            // block can write it back whatever the assertions do.
            string list = VisioSession.AddInFolder + "ServerList.xml";
            string shipped = File.ReadAllText(list);
            try
            {
                using (VisioSession visio = new VisioSession())
                using (Dialogs dialogs = new Dialogs(form =>
                {
                    // The first Add runs with no server names for RETAIL. The second adds two
                    // names separated by a blank line; the saved ids below show that the blank
                    // line is dropped.
                    Dialogs.Find<ComboBox>(form, "cmbServerType").Text = "RETAIL";
                    Dialogs.Click(form, "btnAdd");
                    Dialogs.Find<TextBox>(form, "txtServerNames").Text = "localhost,14330\r\n\r\nlocalhost,14331";
                    Dialogs.Click(form, "btnAdd");
                    Dialogs.Find<ComboBox>(form, "cmbServerType").Text = "SCOM";
                    // scom03 is added to SCOM. The last Save runs with an empty name box.
                    Dialogs.Find<TextBox>(form, "txtServerNames").Text = "scom03";
                    Dialogs.Click(form, "btnAdd");
                    Dialogs.Find<TextBox>(form, "txtServerNames").Text = "";
                    Dialogs.Click(form, "btnSave");
                }))
                {
                    visio.NewDrawing();
                    visio.Click("btnConfigure");
                    // Across four Add clicks and one Save, exactly two messages appear: the
                    // null-name error first, then the general error message.
                    Assert.Equal(new[] { Settings.Default.NullError, Settings.Default.ErrorMessage }, dialogs.Messages);
                }
                XmlDocument saved = new XmlDocument();
                saved.Load(list);
                // Reads the file after the session ends, so these are the values Save wrote to
                // disk. The RETAIL ids keep the order in which they were typed.
                Assert.Equal(new[] { "localhost,14330", "localhost,14331" }, saved.SelectNodes("/cyreVex/va-servertype[@type='RETAIL']/va-servers/@id").Cast<XmlNode>().Select(n => n.Value));
                // Only the number of SCOM server entries is checked here, not their names.
                Assert.Equal(2, saved.SelectNodes("/cyreVex/va-servertype[@type='SCOM']/va-servers").Count);
                // The save also sets the helper's ServerListChanged flag.
                Assert.True(cyreVexHelper.ServerListChanged);
            }
            finally
            {
                // Restores the shipped list even if an assertion above failed.
                File.WriteAllText(list, shipped);
            }
        }

        [Fact]
        public void SelectDataSavesTheFilterAndChangeFilterShowsItsTicks()
        {
            using (VisioSession visio = new VisioSession())
            {
                Document drawing = visio.NewDrawing();
                // Finishing the wizard shows exactly one message, the filter-set notice.
                Assert.Equal(new[] { Settings.Default.ServerFilterSet }, SelectScom(visio).Messages);

                // FilterXML holds only the ticked type: SCOM with both its servers, seven filter
                // attributes under the Alert field, and no SCCM entry.
                Assert.Equal(new[] { "scom01", "scom02" }, cyreVexHelper.FilterXML.SelectNodes("/cyreVex/va-servertype[@type='SCOM']/va-servers/@id").Cast<XmlNode>().Select(n => n.Value));
                Assert.Empty(cyreVexHelper.FilterXML.SelectNodes("//va-servertype[@type='SCCM']").Cast<XmlNode>());
                Assert.Equal(7, cyreVexHelper.FilterXML.SelectNodes("//va-field[@fieldname='Alert']/va-filterattribute").Count);
                // WizardFilterXML still lists the unticked SCCM type, with IsSelected false.
                // ToLower accepts either capitalization of the stored value.
                Assert.Equal("false", cyreVexHelper.WizardFilterXML.SelectSingleNode("//va-servertype[@type='SCCM']/@IsSelected").Value.ToLower());
                // The saved filter is also written into the drawing's solution XML under
                // ServerDataFilter.
                Assert.True(drawing.get_SolutionXMLElementExists("ServerDataFilter"));

                TreeView tree = null;
                // Reopens Select Data and closes it without finishing. The captured tree is read
                // after the form is gone, so the checks see the ticks it was opened with: every
                // SCOM child ticked, SCCM not.
                using (new Dialogs(form => { tree = Dialogs.Find<TreeView>(form, "tvFilter"); Dialogs.Close(form); }))
                    visio.Click("btnSelectData");
                Assert.True(tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "SCOM").Nodes.Cast<TreeNode>().All(n => n.Checked));
                Assert.False(tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "SCCM").Checked);
            }
        }

        [Fact]
        public void SelectDataOffersTheServersThatConfigureSaved()
        {
            string list = VisioSession.AddInFolder + "ServerList.xml";
            string shipped = File.ReadAllText(list);
            try
            {
                using (VisioSession visio = new VisioSession())
                {
                    visio.NewDrawing();
                    // A SCOM filter is saved first, so the wizard reopened below has existing
                    // ticks to compare against.
                    SelectScom(visio);
                    using (new Dialogs(form =>
                    {
                        ListBox types = Dialogs.Find<ListBox>(form, "lstServerTypes");
                        // Selects the list entry whose text starts with "SCOM:" and adds three
                        // names: scom01 and scom02, which the filter already holds, and scom99,
                        // which is new.
                        types.SelectedIndex = types.Items.Cast<object>().ToList().FindIndex(t => t.ToString().StartsWith("SCOM:"));
                        Dialogs.Find<TextBox>(form, "txtServerNames").Text = "scom01\r\nscom02\r\nscom99";
                        Dialogs.Click(form, "btnAdd");
                        Dialogs.Click(form, "btnSave");
                    }))
                        visio.Click("btnConfigure");

                    TreeView tree = null;
                    // After Configure, the wizard lists scom99 under SCOM, and the SCOM node is no
                    // longer ticked.
                    using (new Dialogs(form => { tree = Dialogs.Find<TreeView>(form, "tvFilter"); Dialogs.Close(form); }))
                        visio.Click("btnSelectData");
                    TreeNode scom = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "SCOM");
                    Assert.Contains("scom99", scom.Nodes.Cast<TreeNode>().Select(n => n.Text));
                    Assert.False(scom.Checked);

                    // Running Select Data with SCOM ticked again brings the tick back on the
                    // reopened tree.
                    SelectScom(visio);
                    using (new Dialogs(form => { tree = Dialogs.Find<TreeView>(form, "tvFilter"); Dialogs.Close(form); }))
                        visio.Click("btnSelectData");
                    Assert.True(tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "SCOM").Checked);
                }
            }
            finally
            {
                File.WriteAllText(list, shipped);
            }
        }

        [Fact]
        public void AutoLinkAddsOneRecordsetPerTableThenRefreshesThem()
        {
            using (VisioSession visio = new VisioSession())
            {
                visio.NewDrawing();
                SelectScom(visio);
                // This scope has no form handlers and only gathers messages.
                using (Dialogs dialogs = new Dialogs())
                {
                    // AutoLink is clicked twice. Each click shows the connect message, and the
                    // name check below shows there is still only one recordset per table.
                    visio.Click("btnAutolinkData");
                    visio.Click("btnAutolinkData");
                    Assert.Equal(new[] { Settings.Default.MessageConnecttotheDatabase, Settings.Default.MessageConnecttotheDatabase }, dialogs.Messages);
                }
                // Exactly one recordset per SCOM table, compared after sorting by name.
                Assert.Equal(ScomTables, visio.App.ActiveDocument.DataRecordsets.Cast<DataRecordset>().Select(r => r.Name).OrderBy(n => n));
                // The health recordset holds a System Center row plus one row per computer. The
                // sort key places the System Center row ahead of the host names, which then sort
                // alphabetically.
                Assert.Equal(new[] { "System Center", "app01.west.contoso.local", "db01.east.contoso.local", "mail01.west.contoso.local", "web01.east.contoso.local" }, Column(visio.Recordset("SCOM-Computer-HealthState"), 0).OrderBy(n => n == "System Center" ? "" : n));
                // In row-ID order, the System Center row comes first in the discovery recordset
                // too.
                Assert.Equal("System Center", Column(visio.Recordset("SCOM-Discovery"), 0)[0]);
                // Linking also leaves the child window with ID 2044 of the active window visible.
                Assert.True(visio.App.ActiveWindow.Windows.get_ItemFromID(2044).Visible);
            }
        }

        [Fact]
        public void GenerateDiagramDrawsAPagePerTableWithLinkedGluedShapes()
        {
            using (VisioSession visio = new VisioSession())
            {
                Document drawing = visio.NewDrawing();
                SelectScom(visio);
                // Generate Diagram runs without a prior AutoLink click and still yields one page
                // per table, plus a recordset named like each page.
                visio.Click("btnGenerateDiagram");

                Assert.Equal(ScomTables, drawing.Pages.Cast<Page>().Select(p => p.Name).OrderBy(n => n));
                Page page = drawing.Pages["SCOM-Computer-HealthState"];
                Shape[] servers = page.Shapes.Cast<Shape>().Where(s => s.Master != null && s.Master.Name == "Server").ToArray();
                // Server shapes carry their host name in Prop.NetworkName. The cell formula is
                // turned back into plain text before comparing.
                Assert.Equal(new[] { "app01.west.contoso.local", "db01.east.contoso.local", "mail01.west.contoso.local", "web01.east.contoso.local" }, servers.Select(s => Utilities.FormulaStringToString(s.get_Cells("Prop.NetworkName.Value").FormulaU)).OrderBy(n => n));
                DataRecordset recordset = drawing.DataRecordsets.Cast<DataRecordset>().First(r => r.Name == page.Name);
                // Each server shape is linked to a distinct row of its page's recordset, with row
                // IDs 2 through 5.
                Assert.Equal(new[] { 2, 3, 4, 5 }, servers.Select(s => s.GetLinkedDataRow(recordset.ID)).OrderBy(r => r));
                Shape ethernet = page.Shapes.Cast<Shape>().Single(s => s.Master != null && s.Master.Name == "Ethernet");
                // Four 1-D shapes, one per server. Each has its end glued to the single Ethernet
                // shape and its begin glued to a server; the sorted-name comparison shows every
                // server gets exactly one connector.
                Shape[] connectors = page.Shapes.Cast<Shape>().Where(s => s.Master != null && s.Master.OneD).ToArray();
                Assert.Equal(4, connectors.Length);
                Assert.All(connectors, c => Assert.Same(ethernet, c.get_CellsSRC((short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowXForm1D, (short)VisCellIndices.vis1DEndX).GlueTarget.Shape));
                Assert.Equal(servers.OrderBy(s => s.Name), connectors.Select(c => c.get_CellsSRC((short)VisSectionIndices.visSectionObject, (short)VisRowIndices.visRowXForm1D, (short)VisCellIndices.vis1DBeginX).GlueTarget.Shape).OrderBy(s => s.Name));
                // Exactly one SystemCenterLabel shape is placed on the page.
                Assert.Single(page.Shapes.Cast<Shape>(), s => s.Master != null && s.Master.Name == "SystemCenterLabel");
                Assert.True(drawing.get_SolutionXMLElementExists("ServerDataFilter"));
            }
        }

        [Fact]
        public void RefreshDataBringsNewServerData()
        {
            // Copies the SCOM data files into a fresh temp folder and points SCOM_DATA_DIR at it,
            // so the test can edit a file without touching the shared data. The finally block
            // restores the variable.
            string data = Path.Combine(Path.GetTempPath(), "scom" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            string scom = Environment.GetEnvironmentVariable("SCOM_DATA_DIR");
            foreach (string file in Directory.GetFiles(scom))
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
            Environment.SetEnvironmentVariable("SCOM_DATA_DIR", data);
            try
            {
                using (VisioSession visio = new VisioSession())
                using (new Dialogs())
                {
                    visio.NewDrawing();
                    SelectScom(visio);
                    visio.Click("btnAutolinkData");
                    string db01 = Path.Combine(data, "scom01.xml");
                    // In the copy, every Error health state in scom01.xml becomes Success before
                    // Refresh Data runs.
                    File.WriteAllText(db01, File.ReadAllText(db01).Replace("healthState=\"Error\"", "healthState=\"Success\""));
                    visio.Click("btnRefreshData");

                    DataRecordset health = visio.Recordset("SCOM-Computer-HealthState");
                    Assert.Equal("System Center", Column(health, 0)[0]);
                    // After refreshing, the System Center row stays first and the four computer
                    // rows read Success three times and Warning once, so the edited file was read
                    // again.
                    Assert.Equal(new[] { "Success", "Success", "Success", "Warning" }, Column(health, 1).Skip(1).OrderBy(s => s));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("SCOM_DATA_DIR", scom);
            }
        }

        [Fact]
        public void OptionsSavesTheIntervalWithinItsBounds()
        {
            // enter is assigned inside the handler because it needs the form. Each call types a
            // value and presses OK, and the four calls all use the same form.
            Action<string> enter = null;
            Dialogs dialogs = new Dialogs(form =>
            {
                enter = value =>
                {
                    Dialogs.Find<TextBox>(form, "txtRefreshInterval").Text = value;
                    Dialogs.Click(form, "btnOk");
                };
                // The four entries map, in order, onto the three messages below: "2" is under the
                // minimum of 3, the empty entry gives the log-file error, 99999999 is rejected as
                // an invalid interval, and "5" is accepted.
                enter("2");
                enter("");
                enter("99999999");
                enter("5");
            });
            try
            {
                using (VisioSession visio = new VisioSession())
                using (dialogs)
                {
                    visio.NewDrawing();
                    visio.Click("btnOptions");
                }
                // Read after the session ends, so 5 is the value the settings dialog kept.
                Assert.Equal(5, Settings.Default.TimerIntervalInSeconds);
                Assert.Equal(3, dialogs.Messages.Count);
                Assert.StartsWith("Auto refresh interval cannot be less than 3", dialogs.Messages[0]);
                Assert.Equal("An error has occurred. Please refer the log file", dialogs.Messages[1]);
                Assert.StartsWith("Please enter a valid time interval", dialogs.Messages[2]);
            }
            finally
            {
                // Puts the interval back to 3 and saves it, so the saved value does not leak into
                // later runs.
                Settings.Default.TimerIntervalInSeconds = 3;
                Settings.Default.Save();
            }
        }

        [Fact]
        public void AutoRefreshRefreshesAtOnceThenEveryIntervalUntilOff()
        {
            using (VisioSession visio = new VisioSession())
            using (Dialogs dialogs = new Dialogs())
            {
                visio.NewDrawing();
                // The interval is set to 3 seconds so the timer checks below need only a few
                // seconds of pumping.
                Settings.Default.TimerIntervalInSeconds = 3;
                Office.RibbonControl toggle = new Office.RibbonControl("btnAutoRefresh");
                string invalidated = null;
                // Records the last control id the add-in asked the ribbon to invalidate.
                visio.RibbonUI.Invalidated += id => invalidated = id;
                // Toggling on before any filter exists shows SelectFilter and invalidates the
                // toggle.
                visio.Ribbon().OnToggleButtonAction(toggle, true);
                Assert.Equal(new[] { Settings.Default.SelectFilter }, dialogs.Messages);
                Assert.Equal("btnAutoRefresh", invalidated);

                SelectScom(visio);
                visio.Click("btnAutolinkData");
                int refreshes = 0;
                // Counts DataRecordsetChanged events from here on.
                visio.App.DataRecordsetChanged += r => refreshes++;
                visio.Ribbon().OnToggleButtonAction(toggle, true);
                // Turning on refreshes at once, giving three changes, as many as the linked SCOM
                // recordsets.
                Assert.Equal(3, refreshes);
                // With a 3 s interval, 4.5 s of pumping allows one timed pass, bringing the total
                // to 6. After the toggle is turned off, 3.5 s adds none.
                Pump(4500);
                Assert.Equal(6, refreshes);
                visio.Ribbon().OnToggleButtonAction(toggle, false);
                Pump(3500);
                Assert.Equal(6, refreshes);

                // The first refresh fails: the error is shown, the button released, no timer runs.
                string scom = Environment.GetEnvironmentVariable("SCOM_DATA_DIR");
                // Points the variable at a temp path that was never created, so the immediate
                // refresh fails.
                Environment.SetEnvironmentVariable("SCOM_DATA_DIR", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
                try
                {
                    invalidated = null;
                    visio.Ribbon().OnToggleButtonAction(toggle, true);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("SCOM_DATA_DIR", scom);
                }
                Assert.Contains("Connection cannot be established with SCOM Server.", dialogs.Messages.Last());
                Assert.Equal("btnAutoRefresh", invalidated);
                // No timed refresh follows the failed start: after 3.5 s the count is still 6.
                Pump(3500);
                Assert.Equal(6, refreshes);
            }
        }

        /// <summary>
        /// Waits while processing window messages, so handlers that run on the message loop, such
        /// as a Windows Forms timer, can fire during the wait. A plain sleep would hold them back.
        /// </summary>
        static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void HelpOpensTheGuideOrSaysItIsMissingAndAboutShows()
        {
            // The guide's path is read once, so the message check can format it later.
            string guide = Utilities.AddinHelpFile;
            using (VisioSession visio = new VisioSession())
            using (Dialogs dialogs = new Dialogs(form => Dialogs.Click(form, "btnOk")))
            {
                visio.NewDrawing();
                Assert.True(File.Exists(guide));
                // With the guide present, Help shows no message. After the file is moved away, the
                // second click shows Invalid_HelpFIle formatted with that path, the only message
                // collected.
                visio.Click("btnHelp");
                File.Move(guide, guide + ".away");
                try
                {
                    visio.Click("btnHelp");
                }
                finally
                {
                    File.Move(guide + ".away", guide);
                }
                // About is answered by the handler's btnOk, and AboutForm is the only form
                // recorded.
                visio.Click("btnAbout");
                Assert.Equal(new[] { string.Format(Utilities.GetResourceString("Invalid_HelpFIle"), guide) }, dialogs.Messages);
                Assert.IsType<AboutForm>(dialogs.Forms.Single());
            }
        }

        [Fact]
        public void SavingWritesTheSelectedServersIntoEveryCommandStringAndNewPagesAutoSize()
        {
            using (VisioSession visio = new VisioSession())
            using (new Dialogs())
            {
                Document drawing = visio.NewDrawing();
                SelectScom(visio);
                visio.Click("btnAutolinkData");
                // Saving under a unique temp name makes every recordset's command string end with
                // the selected SCOM servers joined by "|", followed by the recordset's own name.
                drawing.SaveAs(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".vsd"));
                foreach (DataRecordset recordset in drawing.DataRecordsets)
                    Assert.EndsWith("; scomserver=scom01|scom02; RecordsetName=" + recordset.Name, recordset.CommandString);

                // A page added after linking has AutoSize on.
                Assert.True(drawing.Pages.Add().AutoSize);
            }
        }

        [Fact]
        public void OldMenuReachesEachHandlerAndGoesAtQuit()
        {
            // Not wrapped in using, because the menu check after Dispose still needs visio.App.
            VisioSession visio = new VisioSession();
            // The four handlers line up with the four forms the second loop opens: the first three
            // are closed, and About gets OK.
            using (Dialogs dialogs = new Dialogs(Dialogs.Close, Dialogs.Close, Dialogs.Close, form => Dialogs.Click(form, "btnOk")))
            {
                Document drawing = visio.NewDrawing();
                foreach (string caption in new[] { "AutoLink data", "Refresh Data", "Generate Diagram", "Change ServerFilter", "Auto Refresh" })
                    visio.MenuButton(caption).Execute();
                // With no filter saved, each data command shows SelectFilter, and Change
                // ServerFilter shows NoFilterAvailable.
                Assert.Equal(new[] { Settings.Default.SelectFilter, Settings.Default.SelectFilter, Settings.Default.SelectFilter, Settings.Default.NoFilterAvailable, Settings.Default.SelectFilter }, dialogs.Messages);

                foreach (string caption in new[] { "Configure...", "Select Data...", "Options...", "About Visio Add-In for System Center", "Help" })
                    visio.MenuButton(caption).Execute();
                // Help opens no form, so four menu captions yield four forms, in click order.
                Assert.Equal(new[] { typeof(frmServerInfo), typeof(FilterXMLWizard), typeof(AddInSettings), typeof(AboutForm) }, dialogs.Forms.Select(f => f.GetType()));

                SelectScom(visio);
                Office.CommandBarButton autoRefresh = visio.MenuButton("Auto Refresh");
                // With a filter saved, Auto Refresh toggles the menu button down and then up.
                // SelectScom used its own scope, so this scope's count stays at five.
                autoRefresh.Execute();
                Assert.Equal(Office.MsoButtonState.msoButtonDown, autoRefresh.State);
                autoRefresh.Execute();
                Assert.Equal(Office.MsoButtonState.msoButtonUp, autoRefresh.State);
                Assert.Equal(5, dialogs.Messages.Count);
            }
            visio.Dispose();
            // After the session is disposed, the System &Center menu is gone from the menu bar.
            Assert.Empty(visio.App.CommandBars.ActiveMenuBar.Controls.Cast<Office.CommandBarControl>().Where(c => c.Caption == "System &Center"));
        }
    }
}
