/*
 * Connects Visio ribbon callbacks to the add-in's server-data actions. Office gets the ribbon XML
 * from an embedded resource through GetCustomUI, passes the ribbon UI to Ribbon_Load, and sends
 * button clicks to OnAction and the auto-refresh toggle to OnToggleButtonAction. Most actions
 * first make sure a filter is loaded into the static cyreVexHelper.FilterXML, reading it from the
 * active document's ServerDataFilter solution XML when needed. They then use a new cyreVexHelper
 * to load, refresh or generate diagram data. One DataRefreshTimer, created in the constructor, is
 * shared: ConnectToServerData flags it while a refresh runs, the toggle starts and stops it, and
 * the settings dialog updates its interval.
 */
using System;
using Microsoft.Office.Interop.Visio;
using Microsoft.Office.Core;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using cyreVex.ExceptionHandler;
using cyrevex_Framework;

namespace cyreVex.ServerDataAddIn
{
    /// <summary>
    /// Exposed to COM so Office can call the ribbon callbacks on this instance by name.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Ribbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        #region Global Variables


        private const short visEvtAdd = -32768;
        /// <summary>
        /// Null until Office calls Ribbon_Load, so any InvalidateControl call must come after the
        /// ribbon has loaded.
        /// </summary>
        private Microsoft.Office.Core.IRibbonUI ribbon;
        private Microsoft.Office.Interop.Visio.Application vsoApplication = null;
        private const int externalDataPaneID = 2044;

        private object missing = System.Type.Missing;
        private DataRefreshTimer timer;

        /// <summary>
        /// Name of the solution XML element whose presence in the active document tells
        /// IsFilterExists that a filter has been saved there.
        /// </summary>
        internal const string strFilterXmlName = "ServerDataFilter";
        /// <summary>
        /// Class name passed to every AddTrace and vaCustomException call, so logged traces show
        /// which file the error passed through.
        /// </summary>
        private const string mClassName = "Ribbon.cs";
        #endregion

        /// <summary>
        /// The timer is given this ribbon as a back reference and is stopped straight away, so
        /// auto-refresh only begins when the btnAutoRefresh toggle is pressed.
        /// </summary>
        public Ribbon(Microsoft.Office.Interop.Visio.Application visioApplication)
        {
            vsoApplication = visioApplication;
            timer = new DataRefreshTimer(vsoApplication);
            timer.StopTimer();
            timer.ribbonInstance = this;
        }

        #region IRibbonExtensibility Members

        /// <summary>
        /// Ignores ribbonID and returns the same embedded XML for every ribbon Office asks about;
        /// returns null if no resource matches that name.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            return GetResourceText("cyreVex.ServerDataAddIn.Ribbon.xml");
        }

        #endregion

        #region UI Event methods

        /// <summary>
        /// Keeps the ribbon UI so later handlers can invalidate controls and make Office read their
        /// state again.
        /// </summary>
        public void Ribbon_Load(Microsoft.Office.Core.IRibbonUI ribbonUI)
        {
            this.ribbon = ribbonUI;
        }

        public void OnToggleButtonAction(Microsoft.Office.Core.IRibbonControl control, bool IsPressed)
        {
            // Only btnAutoRefresh is handled; a toggle with any other id does nothing.
            switch (control.Id)
            {
                case "btnAutoRefresh":
                    {
                        // On press, one refresh runs right away and the timer starts only after
                        // it. If that refresh throws, StartTimer is never reached: the error is
                        // logged and shown, and the button is shown released again.
                        if (IsPressed)
                        {
                            if (IsvalidFilterAvailable())
                            {
                                try
                                {
                                    ConnectToServerData(true);
                                    // The interval is read from settings on every press (default
                                    // 3), so a changed setting applies the next time auto-refresh
                                    // is turned on.
                                    timer.SetInterval = Properties.Settings.Default.TimerIntervalInSeconds;
                                    timer.StartTimer();
                                }
                                catch (vaCustomException VAEx)
                                {
                                    VAEx.AddTrace(mClassName, "OnToggleButtonAction");
                                    ErrorLog.AddLogEntry(VAEx, MessageType.Critical, true);
                                    MessageBox.Show(VAEx.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
                                    ribbon.InvalidateControl("btnAutoRefresh");
                                }
                            }
                            else
                            {
                                // Runs when no filter is stored in the helper or the document: the
                                // timer is stopped and the control is invalidated so Office shows
                                // it released again.
                                GetPressed(control);
                                timer.StopTimer();
                                ribbon.InvalidateControl("btnAutoRefresh");
                            }
                        }
                        else
                        {
                            // Releasing the toggle only stops the timer; a refresh already in
                            // progress is not interrupted.
                            timer.StopTimer();
                        }
                        break;
                    }
             }
        }

        /// <summary>
        /// Returns false for every control, so any control whose pressed state Office reads through
        /// this callback is shown unpressed.
        /// </summary>
        public bool GetPressed(Microsoft.Office.Core.IRibbonControl control)
        {            
                return false;
        }

        public void OnAction(Microsoft.Office.Core.IRibbonControl control)
        {
            // The case labels must match the control ids in Ribbon.xml; a click from any other id
            // does nothing.
            switch (control.Id)
            {
                case "btnConfigure":                    
                    mnuConfigure_Click();                   
                    break;

                case "btnSelectData":                    
                    mnuSetFilter_Click();                    
                    break;

                case "btnAutolinkData":
                    mnuServerDataConnector_Click();                   
                    break;

                case "btnGenerateDiagram":
                    mnuGenerateDiagram_Click();                    
                    break;

                case "btnOptions":
                    mnuSettings_Click();                    
                    break;

                case "btnRefreshData":
                    mnuRefreshData_Click();                   
                    break;

                case "btnHelp":
                    mnuHelp_Click();
                    break;

                case "btnAbout":
                    mnuAbout_Click();
                    break;     
            }
        }
        #endregion

        #region Supporting Methods

        /// <summary>
        /// IsRefresh chooses between refreshing the existing data pane (true) and filling it for
        /// the first time (false). Any exception reaches the caller as a vaCustomException with
        /// this method added to its trace.
        /// </summary>
        public void ConnectToServerData(Boolean IsRefresh)
        {
            try
            {
                // The flag is set before any work and cleared in the finally block, so it is
                // cleared again on the early return and on any exception.
                timer.isRefreshInProgress = true;
                cyreVexHelper CyreVexHelperObject = new cyreVexHelper(vsoApplication);
                // Returns without throwing when no filter is stored, so the caller sees success
                // even though nothing was loaded.
                if (cyreVexHelper.FilterXML == null)
                {
                    MessageBox.Show(Properties.Settings.Default.SelectFilter, "Visio Add-In for System Center",
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);                    
                    return;
                }
                // The load screen and the external data window are opened before the pane is
                // refreshed or filled.
                CyreVexHelperObject.displayLoadScreen(cyreVexHelper.FilterXML);
                CyreVexHelperObject.CallingExternalDataWindow();
                if (IsRefresh)
                {                    
                    CyreVexHelperObject.RefreshDataPane();
                }
                else
                {
                    CyreVexHelperObject.populateDataPane();
                }                                                                
                
            }
            catch (vaCustomException VAEx)
            {
                VAEx.AddTrace(mClassName, "ConnectToServerData");
                throw VAEx;
            }
            catch (Exception ex)
            {
                // Other exceptions are wrapped, so callers only need to catch vaCustomException
                // from this method.
                throw new vaCustomException(ex, mClassName, "ConnectToServerData");
            }
            finally{
                timer.isRefreshInProgress = false;
            }
        }

        protected void mnuServerDataConnector_Click()
        {
            try
            {
                // Needs an open document, because the filter check and the data connection work on
                // the active document.
                if (vsoApplication.ActiveDocument == null)
                {
                    MessageBox.Show(Properties.Settings.Default.CreateNewDiagram, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);                                                                   
                    return;
                }
                if (IsvalidFilterAvailable())
                {
                    // The connection starts only on Yes; No returns quietly.
                    DialogResult result = MessageBox.Show(Properties.Settings.Default.MessageConnecttotheDatabase, "Visio Add-In for System Center", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        ConnectToServerData(false);                        
                    }
                }
            }
            catch (vaCustomException VAEx)
            {
                VAEx.AddTrace(mClassName, "mnuServerDataConnector_Click");
                ErrorLog.AddLogEntry(VAEx, MessageType.Critical, true);
                MessageBox.Show(VAEx.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                // A general exception is wrapped only to get its CustomMessage text; the log entry
                // records the original exception.
                vaCustomException VAEx = new vaCustomException(ex, mClassName, "mnuServerDataConnector_Click");
                ErrorLog.AddLogEntry(ex, MessageType.Critical, true);
                MessageBox.Show(VAEx.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
        }
       
        /// <summary>
        /// The filter wizard opens only if the server default filter XML has at least one
        /// va-servertype under the cyreVex root. A blank document is added when none is open, because
        /// the filter check reads the active document.
        /// </summary>
        protected void mnuSetFilter_Click()
        {
            try
            {
                if (Utilities.GetServerDefaultXMLFilter().SelectNodes("/cyreVex/va-servertype").Count > 0)
                {                    
                    if (vsoApplication.Documents.Count == 0)
                    {
                        // Adds a blank document when none is open, so there is a document for the
                        // wizard and for IsFilterExists to read.
                        vsoApplication.Documents.Add("");
                    }
                    cyreVexHelper CyreVexHelperObject = new cyreVexHelper(vsoApplication);
                    // IsFilterExists is passed in so the wizard knows whether the active document
                    // already holds a saved filter.
                    CyreVexHelperObject.ConnectFilterWizard(IsFilterExists());
                }
                else
                {
                    MessageBox.Show("Please enter the server type and server name in the Server Configuration form.", "Visio Add-In for System Center",
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);                    
                    return;
                }
            }
            catch (vaCustomException VAEx)
            {
                VAEx.AddTrace(mClassName, "mnuSetFilter_Click");
                ErrorLog.AddLogEntry(VAEx, MessageType.Critical, true);
                MessageBox.Show(VAEx.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                // Unlike the vaCustomException case, general exceptions are shown but not written
                // to the error log.
                MessageBox.Show(ex.Message, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
        }

        protected void mnuConfigure_Click()
        {
            try
            {
                // Adds a blank document when none is open, so there is an ActiveDocument to hand
                // to the server form.
                if (vsoApplication.Documents.Count == 0)
                {
                    vsoApplication.Documents.Add("");
                }
                using (frmServerInfo frm = new frmServerInfo(vsoApplication.ActiveDocument))
                {
                    frm.ShowDialog();
                }

            }
            catch (vaCustomException VAEx)
            {
                VAEx.AddTrace(mClassName, "mnuConfigure_Click");
                ErrorLog.AddLogEntry(VAEx, MessageType.Critical, true);
                MessageBox.Show(VAEx.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
        }
       
        protected void mnuChangeFilter_Click()
        {
            try
            {                
                // Opens the wizard in edit mode (true) only when the active document already holds
                // a ServerDataFilter element; otherwise the NoFilterAvailable message is shown.
                if (IsFilterExists())
                {
                    cyreVexHelper CyreVexHelperObject = new cyreVexHelper(vsoApplication);
                    CyreVexHelperObject.ConnectFilterWizard(true);
                }
                else
                {
                    MessageBox.Show(Properties.Settings.Default.NoFilterAvailable, "Visio Add-In for System Center",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }               
                
            }
            catch (vaCustomException VAEx)
            {
                VAEx.AddTrace(mClassName, "mnuChangeFilter_Click");
                ErrorLog.AddLogEntry(VAEx, MessageType.Critical, true);
                MessageBox.Show(VAEx.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
        }

        protected void mnuRefreshData_Click()
        {
            try
            {
                if (IsvalidFilterAvailable())
                {
                    // The wait cursor is set only after the filter check passes, and the finally
                    // block restores the default cursor on every path.
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    ConnectToServerData(true);
                }
            }
            catch (vaCustomException VAEx)
            {
                VAEx.AddTrace(mClassName, "mnuRefreshData_Click");
                ErrorLog.AddLogEntry(VAEx, MessageType.Critical, true);
                MessageBox.Show(VAEx.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                vaCustomException VAEx = new vaCustomException(ex, mClassName, "mnuRefreshData_Click");
                ErrorLog.AddLogEntry(ex, MessageType.Critical, true);
                MessageBox.Show(VAEx.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }      

        protected void mnuGenerateDiagram_Click()
        {
            try
            {
                if (IsvalidFilterAvailable())
                {
                    // No va-servertype entries under the cyreVex root of the server default filter
                    // means no server data is configured. The user is asked whether to go on with
                    // the stored filter, and the dialog's default button is No.
                    if (Utilities.GetServerDefaultXMLFilter().SelectNodes("/cyreVex/va-servertype").Count == 0)
                    {
                        if (DialogResult.Yes == MessageBox.Show("Server data not found. Click 'Yes' to continue with the previous filter criteria, "
                            + "click 'No' to enter the server data and then set the filter using the Select Data option, then try again.", "Confirm Generate Diagram",
                                   MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                        {
                            // Yes generates from the filter already in cyreVexHelper.FilterXML,
                            // even though no server types are configured.
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                            cyreVexHelper CyreVexHelperObject = new cyreVexHelper(vsoApplication);
                            CyreVexHelperObject.displayLoadScreen(cyreVexHelper.FilterXML);
                            CyreVexHelperObject.GenerateDiagram();
                            CyreVexHelperObject.CallingExternalDataWindow();
                            CyreVexHelperObject.SetDocumentXml(vsoApplication.ActiveDocument, cyreVexHelper.WizardFilterXML);
                            vsoApplication.ActiveWindow.Page
                                = vsoApplication.ActiveDocument.Pages[1];                            
                        }
                        else
                        {
                            // No opens the server form without a document, then runs the Select
                            // Data flow. That flow checks again for server types before it opens
                            // the wizard.
                            using (frmServerInfo frm = new frmServerInfo())
                            {
                                frm.ShowDialog();
                            }
                            mnuSetFilter_Click();
                        }                        
                    }
                    else
                    {
                        // Fixed order of steps: load screen, diagram generation, external data
                        // window, then the wizard filter XML is stored with the active document.
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        cyreVexHelper CyreVexHelperObject = new cyreVexHelper(vsoApplication);
                        CyreVexHelperObject.displayLoadScreen(cyreVexHelper.FilterXML);
                        CyreVexHelperObject.GenerateDiagram();
                        CyreVexHelperObject.CallingExternalDataWindow();
                        CyreVexHelperObject.SetDocumentXml(vsoApplication.ActiveDocument, cyreVexHelper.WizardFilterXML);
                        // Visio page collections are 1-based, so Pages[1] is the first page, and
                        // the window shows it after generation.
                        vsoApplication.ActiveWindow.Page
                            = vsoApplication.ActiveDocument.Pages[1];
                    }
                }
            }
            catch (vaCustomException VAEx)
            {
                VAEx.AddTrace(mClassName, "mnuGenerateDiagram_Click");
                ErrorLog.AddLogEntry(VAEx, MessageType.Critical, true);
                MessageBox.Show(VAEx.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        protected void mnuHelp_Click()
        {
            // Checks that the help file exists before starting it, so a missing file gets a
            // formatted message that includes the path.
            if (File.Exists(Utilities.AddinHelpFile))
            {
                try
                {
                    FileInfo helpFile = new FileInfo(Utilities.AddinHelpFile);
                    Process proc = new Process();
                    proc.StartInfo.FileName = helpFile.FullName;
                    // Started through the shell by file path, so the file opens in whatever
                    // application is associated with its type.
                    proc.Start();                    
                }
                catch (Win32Exception ex)
                {
                    // Only native error code 1155 gets a message; any other Win32Exception is
                    // swallowed without feedback.
                    if (ex.NativeErrorCode == 1155)
                    {
                        MessageBox.Show(Utilities.GetResourceString("PDF_Viewer_Error"), Utilities.GetResourceString("MessageBoxCaption")
                       , MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);                        
                    }
                }
            }
            else
            {
                MessageBox.Show(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                   Utilities.GetResourceString("Invalid_HelpFIle"), Utilities.AddinHelpFile)
                   , Utilities.GetResourceString("MessageBoxCaption")
                   , MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }           
        }        

        /// <summary>
        /// The dialog result is not checked: the timer interval is read again from settings
        /// whenever the dialog closes, so a timer that is already running picks up a changed value.
        /// </summary>
        protected void mnuSettings_Click()
        {
            using (AddInSettings form = new AddInSettings())
            {
                form.ShowDialog();
            }
            if (timer != null)
                timer.SetInterval = Properties.Settings.Default.TimerIntervalInSeconds;
        }

        protected void mnuAbout_Click()
       {
          using(AboutForm aboutfrm = new AboutForm())
            {
                aboutfrm.ShowDialog();
            }
       }
        
        

        /// <summary>
        /// Loads the filter lazily. When cyreVexHelper.FilterXML is null and the active document
        /// holds a saved filter, the filter is parsed into that static field and true is returned;
        /// with no saved filter the SelectFilter message is shown and false is returned. Once the
        /// field is set, true is returned without looking at the active document again.
        /// </summary>
        private Boolean IsvalidFilterAvailable()
        {
            cyreVexHelper CyreVexHelperObject = new cyreVexHelper(vsoApplication);
            XMLHelper xmlHelper = new XMLHelper();
            if (cyreVexHelper.FilterXML == null)
            {
                if (IsFilterExists())
                {
                    cyreVexHelper.FilterXML = xmlHelper.GetFilterFromPersistedXML(CyreVexHelperObject.GetPersistedFilter());
                    return true;
                }
                else
                {
                    MessageBox.Show(Properties.Settings.Default.SelectFilter, "Visio Add-In for System Center",
                       MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);                    
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false when no document is open; otherwise returns whether the active document
        /// has a solution XML element named strFilterXmlName.
        /// </summary>
        private Boolean IsFilterExists()
        {
            if (vsoApplication.ActiveDocument != null)
            {                
                if (vsoApplication.ActiveDocument.get_SolutionXMLElementExists(strFilterXmlName))
                {                    
                    return true;
                }
                else
                {                    
                    return false;
                }
            }
            else
            {                
                return false;
            }
        }

        /// <summary>
        /// Matches manifest resource names with a case-insensitive ordinal compare and returns the
        /// full text of the first match, or null when none matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (String.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }
        #endregion
    }
}
