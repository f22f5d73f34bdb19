/*
 * Receives Visio events for the add-in and builds its "System Center" menu in the drawing window.
 * It also routes menu clicks to actions that configure servers, set or change a filter, connect
 * data, refresh and generate diagrams. Visio calls VisEventProc, and the first call captures the
 * application, hooks its save, page-added and quit events, and builds the menu. A marker event
 * whose command is "Addin Start" advises document create, open and close events back to this same
 * sink. Document events then register or unregister the ribbon for drawings that carry the
 * User.IsSCOMConnector cell. Menu actions share the static filter held by cyreVexHelper and the
 * filter stored in the active document's solution XML.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Visio;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using Microsoft.Office.Core;
using System.Windows.Forms;
using System.Diagnostics;
using cyrevex_Framework;
using cyreVex.ExceptionHandler;
using Office = Microsoft.Office.Core;

namespace cyreVex.ServerDataAddIn
{
    /// <summary>
    /// The class is exposed to COM under a fixed ProgId and implements IVisEventProc, so Visio can
    /// call it back through AddAdvise. One instance both receives events and owns the menu, ribbon
    /// and timer state.
    /// </summary>
    [ComVisible(true),
    ProgId("cyreVex.ServerDataAddIn.EventSink")]
    public class EventSink : IVisEventProc
    {
        #region Declarations

        private object missing = Type.Missing;
        private const short visEvtAdd = -32768;
        private const int externalDataPaneID = 2044;
        /// <summary>
        /// Name of the solution XML element in which a document stores its filter; the save handler
        /// reads it and IsFilterExists tests for it.
        /// </summary>
        internal const string strFilterXmlName = "ServerDataFilter";
        private const string mClassName = "EventSink";

        /// <summary>
        /// Null until the first call to VisEventProc and set only once after that; every later
        /// handler reads the application from here.
        /// </summary>
        Microsoft.Office.Interop.Visio.Application vsoApplication;
        /// <summary>
        /// The advise objects are kept so that addAdviseEvents can see an event is already advised
        /// and does not add a second callback for it.
        /// </summary>
        Event documentCreated;
        /// <summary>
        /// Static, so it is shared by every sink instance; it holds the first qualifying drawing
        /// that was opened and is cleared only when that same drawing closes.
        /// </summary>
        static Document activeDocument;
        Event documentOpened;
        Event documentBeforeClose;
        /// <summary>
        /// After addMenu runs, this refers to the last button that was wired in its loop.
        /// </summary>
        Office.CommandBarButton cmdBarButton;
        private Ribbon ribbonMenu;
        private UIObject vsoUIObject;
        /// <summary>
        /// Stays null until the first marker event; mnuSettings_Click checks for null, and
        /// mnuAutoRefresh_Click relies on a marker event having arrived first.
        /// </summary>
        private DataRefreshTimer timer;

        // Menu Declaration
        Microsoft.Office.Interop.Visio.MenuItem mnuConfigure;
        Microsoft.Office.Interop.Visio.MenuItem mnuServerDataConnector;
        private Microsoft.Office.Interop.Visio.MenuItem mnuSetFilter;
        private Microsoft.Office.Interop.Visio.MenuItem mnuRefreshData;
        private Microsoft.Office.Interop.Visio.MenuItem mnuGenerateDiagram;
        private Microsoft.Office.Interop.Visio.MenuItem mnuAutoRefresh;
        private Microsoft.Office.Interop.Visio.MenuItem mnuSettings;
        private Microsoft.Office.Interop.Visio.MenuItem mnuAboutAddIn;
        private Microsoft.Office.Interop.Visio.MenuItem mnuHelp;

        #endregion Declarations

        #region Constructors
        /// <summary>
        /// Constructor of EventSink class.
        /// </summary>
        /// <param name="ribbon"></param>
        public EventSink(Ribbon ribbon)
        {
            // The ribbon is kept so the same instance can be registered and unregistered for each
            // qualifying document.
            ribbonMenu = ribbon;
        }

        /// <summary>
        /// Visio calls this for every advised event; the source is the application, the subject the
        /// document of a document event. The first event ties this sink to its application.
        /// </summary>
        public object VisEventProc(short eventCode, object source, int eventID, int eventSeqNum, object subject, object moreInfo)
        {
            // Only the first event sets up the application hooks and the menu, so later events do
            // not attach duplicate handlers or build duplicate menus.
            if (vsoApplication == null)
            {
                vsoApplication = (Microsoft.Office.Interop.Visio.Application)source;
                vsoApplication.DocumentSaved += new EApplication_DocumentSavedEventHandler(vsoApplication_DocumentSaved);
                vsoApplication.PageAdded += new EApplication_PageAddedEventHandler(vsoApplication_PageAdded);
                vsoApplication.BeforeQuit += new EApplication_BeforeQuitEventHandler(vsoApplication_BeforeQuit);
                addMenu();
            }
            // Event codes that do not match any case are ignored, and the method returns null for
            // every event.
            switch (eventCode)
            {
                // Document creation and document opening share one handler, because both need the
                // same ribbon and page setup.
                case (short)VisEventCodes.visEvtCodeDocCreate:
                case (short)VisEventCodes.visEvtCodeDocOpen:
                    applicationObject_DocumentCreatedOpened((Document)subject);
                    break;
                // The close event code is the sum of the delete flag and the document object flag;
                // it must equal the value advised in addAdviseEvents, or close events would never
                // match this case.
                case (short)VisEventCodes.visEvtDel + (short)VisEventCodes.visEvtDoc:
                    applicationObject_BeforeDocumentClose((Document)subject);
                    break;
                // Marker events from the application carry commands in their event info, which
                // handleMarkerEvent reads back from Visio.
                case (short)VisEventCodes.visEvtApp + (short)VisEventCodes.visEvtMarker:
                    handleMarkerEvent();
                    break;
            }
            return null;
        }

        private void vsoApplication_BeforeQuit(Microsoft.Office.Interop.Visio.Application app)
        {
            // The custom menu is removed from the menu bar before Visio quits.
            deleteMenu();
        }

        private void vsoApplication_PageAdded(Microsoft.Office.Interop.Visio.Page Page)
        {
            // Every page added to any open document gets AutoSize, not only pages in qualifying
            // drawings.
            Page.AutoSize = true;
        }

        /// <summary>
        /// On every save, the stored filter is parsed again and used to rebuild the CommandString
        /// of each data recordset in the document. For example, selected SCOM ids a and b with SCCM
        /// id c give "...; scomserver=a|b; sccmserver=c; RecordsetName=X". The document is expected
        /// to contain the filter element with a va-servers table whose rows have IsSelected,
        /// ServerType and id columns.
        /// </summary>
        private void vsoApplication_DocumentSaved(Document Doc)
        {
            int iCount = Doc.SolutionXMLElementCount; //return total count of SolutionXML elements,
            EnumerableRowCollection<string> scomServers, sccmServers;
            string xmlfilterInformation = string.Empty;
            XmlDocument xmlDoc = new XmlDocument();
            DataSet ds = new DataSet();
            string scomservers = string.Empty;
            string sccmservers = string.Empty;

            // This is the fixed start of every command string, naming the provider and the data
            // module; the server lists and the recordset name are appended after it.
            xmlfilterInformation = "Provider=.NET;" +
                                 "datamodule=SystemCenterHandler.SystemCenterHandler,SystemCenterHandler," +
                                 "Version=1.0.0.0," +
                                 "Culture=neutral,PublicKeyToken=1f6fd3bcc26e0cac";
            xmlDoc.LoadXml(Doc.get_SolutionXMLElement(strFilterXmlName));

            // The second attribute of the first SolutionXML node holds a whole XML document as
            // text. Its UTF-8 bytes are re-read into a DataSet so the server rows can be queried
            // as tables.
            MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlDoc.SelectNodes("//SolutionXML").Item(0).Attributes[1].Value));
            ds.ReadXml(memoryStream);

            // Only rows that are marked selected and typed SCOM are kept; both comparisons ignore
            // case, so "true" and "scom" also match.
            scomServers = from server in ds.Tables["va-servers"].AsEnumerable()
                                 where server.Field<string>("IsSelected").Equals("True", StringComparison.OrdinalIgnoreCase) && server.Field<string>("ServerType").Equals("SCOM", StringComparison.OrdinalIgnoreCase)
                                 select server.Field<string>("id");

            sccmServers = from server in ds.Tables["va-servers"].AsEnumerable()
                          where server.Field<string>("IsSelected").Equals("True", StringComparison.OrdinalIgnoreCase) && server.Field<string>("ServerType").Equals("SCCM", StringComparison.OrdinalIgnoreCase)
                          select server.Field<string>("id");

            // The ids are joined with "|", and the first id is written without a leading
            // separator; a duplicate id appears as often as its rows do.
            foreach (string scomServerid in scomServers)
            {
                scomservers = scomservers.Equals(string.Empty) ? scomServerid : scomservers + "|" + scomServerid;
            }
            foreach (string sccmServerid in sccmServers)
            {
                sccmservers = sccmservers.Equals(string.Empty) ? sccmServerid : sccmservers + "|" + sccmServerid;
            }

            // A key is appended only when at least one id was found, so with nothing selected the
            // command string holds just the provider and module part.
            if (!scomservers.Equals(string.Empty))
                xmlfilterInformation += "; scomserver=" + scomservers;
            if (!sccmservers.Equals(string.Empty))
                xmlfilterInformation += "; sccmserver=" + sccmservers;

            // Each recordset gets the same server part plus its own name, so the data module can
            // tell which recordset is asking.
            foreach (DataRecordset dataRecordSet in Doc.DataRecordsets)
            {
                dataRecordSet.CommandString = xmlfilterInformation + "; RecordsetName=" + dataRecordSet.Name;
            }
        }

        private void handleMarkerEvent()
        {
            //"An event marker was encountered in the drawing."
            string EventInfo;
            string commandName;
            try
            {
                // The marker text of the event that is being handled is fetched from Visio; if
                // none is returned, nothing further happens.
                EventInfo = vsoApplication.get_EventInfo((short)VisEventCodes.visEvtIdMostRecent);

                if (EventInfo == null)
                    return;

                // The marker is parsed into key/value pairs; when it has no "cmd" key, the text
                // after the last '/' is used as the command, so "a/b/Addin Start" yields "Addin
                // Start".
                Hashtable markerValues = Utilities.ParseMarkerEventContext(EventInfo);

                if (markerValues["cmd"] == null)
                {
                    string[] splitEvt = EventInfo.Split('/');
                    commandName = splitEvt[splitEvt.Length - 1];
                }
                else
                {
                    commandName = markerValues["cmd"].ToString();
                }

                // On "Addin Start", document events are advised, and the current document is
                // processed as if it had just opened, because its open event came before the
                // advise.
                if (commandName == "Addin Start")
                {
                    addAdviseEvents();

                    if (vsoApplication.ActiveDocument != null)
                    {
                        applicationObject_DocumentCreatedOpened(vsoApplication.ActiveDocument);
                    }
                }
                // The timer is created on the first marker event and kept, so a running auto
                // refresh stays reachable. Auto refresh and settings depend on this field being set.
                if (timer == null)
                    timer = new DataRefreshTimer(vsoApplication);
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown to Visio instead of being swallowed.
                ErrorLog.AddLogEntry(ex, MessageType.Error, true);
                throw;
            }
        }

        /// <summary>
        /// Event will fire when documnet is created, documnet is open,
        /// and before closing of document.
        /// </summary>
        private void addAdviseEvents()
        {
            try
            {
                // A wait cursor is shown while advising, and the finally block always restores the
                // default cursor.
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

                // Get referencewith respect to Visio event
                EventList events = vsoApplication.EventList;

                // When a document is created.
                if (documentCreated == null)
                {
                    // Empty target and arguments send each advised event straight back to
                    // VisEventProc on this object.
                    documentCreated = events.AddAdvise((short)VisEventCodes.visEvtCodeDocCreate, this, "", "");
                }
                // When a document is open.
                if (documentOpened == null)
                {
                    documentOpened = events.AddAdvise((short)VisEventCodes.visEvtCodeDocOpen, this, "", "");
                }
                // Before closing the document
                if (documentBeforeClose == null)
                {
                    // The sum of the two flags is cast back to short so it matches the case label
                    // in VisEventProc.
                    documentBeforeClose = events.AddAdvise((short)((short)VisEventCodes.visEvtDel + (short)VisEventCodes.visEvtDoc), this, "", "");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.AddLogEntry(ex, MessageType.Error, true);
                throw;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        ///     Occurs when Event handler of document before is triggered.
        /// </summary>
        /// <param name="visioDocument">
        ///     visioDocument is the interface that represents a Visio document.
        /// </param>
        private void applicationObject_BeforeDocumentClose(Document visioDocument)
        {
            try
            {
                // Stencils are skipped, whether they are recognised by their .vss or .vsx
                // extension or by their document type.
                string docName = visioDocument.FullName.ToLower();
                if (docName.EndsWith(".vss", StringComparison.OrdinalIgnoreCase) || (docName.EndsWith(".vsx", StringComparison.OrdinalIgnoreCase) || visioDocument.Type == Microsoft.Office.Interop.Visio.VisDocumentTypes.visTypeStencil))
                {
                    return;
                }
                // Only drawings that have User.IsSCOMConnector in their own document sheet are
                // handled; the ribbon was never registered for any other drawing.
                if (!Convert.ToBoolean(visioDocument.DocumentSheet.get_CellExistsU("User.IsSCOMConnector", (short)VisExistsFlags.visExistsLocally)))
                {
                    return;
                }
                // The static reference is cleared only when the closing drawing is the one it
                // holds; closing any other drawing leaves it unchanged.
                if (activeDocument == visioDocument)
                {
                    activeDocument = null;
                }

                vsoApplication.UnregisterRibbonX(ribbonMenu, visioDocument);
            }
            catch (Exception ex)
            {
                // Errors are logged but not rethrown, so a failure here cannot interrupt Visio
                // closing the document.
                ErrorLog.AddLogEntry(ex, MessageType.Error, true);
            }
        }

        private void applicationObject_DocumentCreatedOpened(Document visioDocument)
        {
            try
            {
                string docName = visioDocument.FullName.ToLower();
                // The same stencil and connector-cell filter as on close, so ribbon registration
                // and unregistration apply to the same set of documents.
                if ((docName.EndsWith(".vss", StringComparison.OrdinalIgnoreCase)) || (docName.EndsWith(".vsx", StringComparison.OrdinalIgnoreCase)) || (visioDocument.Type == Microsoft.Office.Interop.Visio.VisDocumentTypes.visTypeStencil))
                {
                    return;
                }
                if (!Convert.ToBoolean(visioDocument.DocumentSheet.get_CellExistsU("User.IsSCOMConnector", (short)VisExistsFlags.visExistsLocally)))
                {
                    return;
                }
                // The Saved flag is captured before the ribbon and page changes and restored
                // afterwards, so merely opening a drawing does not mark it as modified.
                bool status = visioDocument.Saved;
                // The ribbon is registered per document in drawing mode, so it appears only in
                // windows of qualifying drawings.
                vsoApplication.RegisterRibbonX(ribbonMenu, visioDocument, VisRibbonXModes.visRXModeDrawing, "System Center");

                //Let the page resize automatically to fit the drawing
                Microsoft.Office.Interop.Visio.Page activePage = visioDocument.Application.ActivePage as Microsoft.Office.Interop.Visio.Page;
                activePage.AutoSize = true;
                // Only the first qualifying drawing is recorded; later ones leave the static
                // reference unchanged until it is cleared on close.
                if (activeDocument == null)
                {
                    activeDocument = visioDocument;
                }
                visioDocument.Saved = status; // Preserve the Status
                
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so one bad document does not stop later events
                // from being handled.
                ErrorLog.AddLogEntry(ex, MessageType.Error, true);
            }
        }
        #endregion

        #region Main Menu
        /// <summary>
        /// Getting the server datas
        /// </summary>
        private void ConnectToServerData(bool IsRefresh)
        {
            try
            {
                // FilterXML is static on cyreVexHelper, so a filter loaded by any earlier action
                // is seen here too.
                cyreVexHelper objHelper = new cyreVexHelper(vsoApplication);
                if (cyreVexHelper.FilterXML == null)
                {
                    MessageBox.Show(cyreVex.ServerDataAddIn.Properties.Settings.Default.SelectFilter, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    return;
                }

                // The order matters: the load screen uses the filter, the external data window is
                // opened next, and only then is the pane refreshed (IsRefresh true) or populated
                // for the first time (false).
                objHelper.displayLoadScreen(cyreVexHelper.FilterXML);

                objHelper.CallingExternalDataWindow(); // Connect server data with database here
                if (IsRefresh)
                {
                    // Refresh the shapes and XMLfilter
                    objHelper.RefreshDataPane();

                }
                else
                {
                    // To populate the filter
                    objHelper.populateDataPane();
                }
            }
            catch (vaCustomException ex)
            {
                // Custom exceptions get this method added to their trace and are rethrown; any
                // other exception is wrapped with the class and method name, so callers only ever
                // see vaCustomException.
                ex.AddTrace(mClassName, "ConnectToServerData");
                throw ex;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "ConnectToServerData");
            }
        }

        /// <summary>
        /// Builds the "System Center" menu of the drawing window; every button's click reaches
        /// OnCommandBarButtonClick, which dispatches on its caption.
        /// </summary>
        private void addMenu()
        {
            // The built-in menus are taken and a new menu is appended to the drawing window's menu
            // set; nothing shows until SetCustomMenus is called.
            vsoUIObject = vsoApplication.BuiltInMenus;
            Microsoft.Office.Interop.Visio.Menu menu = vsoUIObject.MenuSets.get_ItemAtID((int)VisUIObjSets.visUIObjSetDrawing).Menus.Add();
            menu.Caption = cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionServerData;
            mnuConfigure = addMenuItem(menu, cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionConfigure);
            mnuSetFilter = addMenuItem(menu, cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionSetFilter);
            // The Change Filter item is not stored in a field; it is found again only by its
            // caption when clicked.
            addMenuItem(menu, cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionChangeFilter);
            mnuServerDataConnector = addMenuItem(menu, cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionServerDataConnect);
            mnuGenerateDiagram = addMenuItem(menu, cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionGenerateDiagram);
            mnuRefreshData = addMenuItem(menu, cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionDataRefresh);
            mnuAutoRefresh = addMenuItem(menu, "Auto Refresh");
            mnuSettings = addMenuItem(menu, cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionSettings);
            mnuHelp = addMenuItem(menu, "Help");
            mnuAboutAddIn = addMenuItem(menu, "About Visio Add-In for System Center");
            // Applying the custom menus replaces the application's menus with this modified set.
            vsoApplication.SetCustomMenus(vsoUIObject);

            // The new menu is found on the active menu bar by its caption, and every control in it
            // gets the shared Click handler; the caption must match the one set above for this
            // lookup to work.
            Microsoft.Office.Core.CommandBarPopup popup = (Microsoft.Office.Core.CommandBarPopup)vsoApplication.CommandBars.ActiveMenuBar.Controls[menu.Caption];
            foreach (Office.CommandBarControl control in popup.Controls)
            {
                cmdBarButton = (Office.CommandBarButton)control;
                cmdBarButton.Click += new Office._CommandBarButtonEvents_ClickEventHandler(OnCommandBarButtonClick);
            }
        }

        /// <summary>
        /// A new item is appended at the end of the menu, so the order of calls in addMenu is the
        /// order in which the items appear.
        /// </summary>
        private static Microsoft.Office.Interop.Visio.MenuItem addMenuItem(Microsoft.Office.Interop.Visio.Menu menu, string caption)
        {
            Microsoft.Office.Interop.Visio.MenuItem item = menu.MenuItems.Add();
            item.Caption = caption;
            return item;
        }

        /// <summary>
        /// This method will delete the menu when add-in is unloaded
        /// </summary>
        private void deleteMenu()
        {
            try
            {
                // The menu is found by the same settings caption used in addMenu and deleted.
                Microsoft.Office.Core.CommandBars cmdBars = vsoApplication.CommandBars as Microsoft.Office.Core.CommandBars;
                // If you're deleting a menu command
                Microsoft.Office.Core.CommandBarPopup menu =
                    (Microsoft.Office.Core.CommandBarPopup)cmdBars.ActiveMenuBar.Controls[cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionServerData];
                menu.Delete(true);
            }
            catch (Exception err)
            {
                ErrorLog.AddLogEntry(err, MessageType.Error, true);
                MessageBox.Show(err.Message, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
                // After logging and showing the message, the error is rethrown to the quit
                // handler.
                throw;
            }
        }
        #endregion Main Menu

        #region AddIn events

        /// <summary>
        /// All click events are going through this.
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private void OnCommandBarButtonClick(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                #region Command bar
                // Dispatch compares the clicked caption with the captions used in addMenu,
                // including the three literal ones, so each caption must be unique and identical
                // in both places; a click on an unmatched caption does nothing.
                if (Ctrl.Caption == cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionSettings)
                {
                    mnuSettings_Click(Ctrl, ref CancelDefault);
                }
                else if (Ctrl.Caption == cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionConfigure)
                {
                    mnuConfigure_Click(Ctrl, ref CancelDefault);
                }
                else if (Ctrl.Caption == cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionSetFilter)
                {
                    mnuSetFilter_Click(Ctrl, ref CancelDefault);
                }
                else if (Ctrl.Caption == cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionChangeFilter)
                {
                    mnuChangeFilter_Click(Ctrl, ref CancelDefault);
                }
                else if (Ctrl.Caption == cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionServerDataConnect)
                {
                    mnuServerDataConnector_Click(Ctrl, ref CancelDefault);
                }
                else if (Ctrl.Caption == cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionDataRefresh)
                {
                    mnuRefreshData_Click(Ctrl, ref CancelDefault);
                }
                else if (Ctrl.Caption == cyreVex.ServerDataAddIn.Properties.Settings.Default.MenuCaptionGenerateDiagram)
                {
                    mnuGenerateDiagram_Click(Ctrl, ref CancelDefault);
                }
                else if (Ctrl.Caption == "Auto Refresh")
                {
                    mnuAutoRefresh_Click(Ctrl, ref CancelDefault);
                }
                else if (Ctrl.Caption == "Help")
                {
                    mnuHelp_Click(Ctrl, ref CancelDefault);
                }
                else if (Ctrl.Caption == "About Visio Add-In for System Center")
                {
                    mnuAbout_Click(Ctrl, ref CancelDefault);
                }
                #endregion Command bar
            }
            catch (vaCustomException customErr)
            {
                // Errors that escape a menu action are logged as critical and shown to the user,
                // so none of them reaches Office.
                customErr.AddTrace(mClassName, "OnCommandBarButtonClick");
                ErrorLog.AddLogEntry(customErr, MessageType.Critical, true);
                System.Windows.Forms.MessageBox.Show(customErr.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            catch (Exception err)
            {
                vaCustomException customError = new vaCustomException(err, mClassName, "OnCommandBarButtonClick");
                ErrorLog.AddLogEntry(err, MessageType.Critical, true);
                MessageBox.Show(customError.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
        }
        #endregion AddIn events

        #region Main Menu events

        protected void mnuServerDataConnector_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                // Connecting needs an open document, and the user is told when there is none.
                if (vsoApplication.ActiveDocument == null)
                {
                    MessageBox.Show(cyreVex.ServerDataAddIn.Properties.Settings.Default.CreateNewDiagram, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    return;
                }
                else if (IsvalidFilterAvailable())
                {
                    // To Check the Filter is available or not
                    // Connect data to data base
                    if (MessageBox.Show(cyreVex.ServerDataAddIn.Properties.Settings.Default.MessageConnecttotheDatabase, "Visio Add-In for System Center", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                    {
                        // Passing false makes ConnectToServerData fill the data pane instead of
                        // refreshing it.
                        ConnectToServerData(false);
                    }
                }
            }
            catch (vaCustomException customErr)
            {
                customErr.AddTrace(mClassName, "mnuServerDataConnector_Click");
                ErrorLog.AddLogEntry(customErr, MessageType.Critical, true);
                MessageBox.Show(customErr.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            catch (Exception err)
            {
                vaCustomException customError = new vaCustomException(err, mClassName, "mnuServerDataConnector_Click");
                ErrorLog.AddLogEntry(err, MessageType.Critical, true);
                MessageBox.Show(customError.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
        }

        protected void mnuSetFilter_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                // At least one va-servertype node must already exist in the server configuration
                // before a filter can be set.
                if (Utilities.GetServerDefaultXMLFilter().SelectNodes("/cyreVex/va-servertype").Count > 0)
                {
                    // A blank document is created when none is open, so the wizard has a document
                    // to work on.
                    if (vsoApplication.Documents.Count == 0)
                        vsoApplication.Documents.Add("");
                    // True tells the wizard that the active document already has a stored filter
                    // to edit.
                    bool status = IsFilterExists();
                    // call filter wizard here
                    cyreVexHelper objHelper = new cyreVexHelper(vsoApplication);
                    objHelper.ConnectFilterWizard(status);
                }
                else
                {
                    MessageBox.Show("Please enter the server type and server name in the Server Configuration form.", "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    return;
                }


            }
            catch (vaCustomException customErr)
            {
                customErr.AddTrace(mClassName, "mnuSetFilter_Click");
                ErrorLog.AddLogEntry(customErr, MessageType.Critical, true);
                MessageBox.Show(customErr.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }

        }

        protected void mnuConfigure_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                // A blank document is created when none is open, so the form always receives an
                // active document.
                if (vsoApplication.Documents.Count == 0)
                    vsoApplication.Documents.Add("");

                using (frmServerInfo frmserverInfo = new frmServerInfo(vsoApplication.ActiveDocument))
                {
                    frmserverInfo.ShowDialog();
                }
            }
            catch (vaCustomException customErr)
            {
                customErr.AddTrace(mClassName, "mnuSetFilter_Click");
                ErrorLog.AddLogEntry(customErr, MessageType.Critical, true);
                MessageBox.Show(customErr.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
        }

        protected void mnuChangeFilter_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                // Changing is offered only when the active document already holds a stored filter
                // element.
                if (IsFilterExists())
                {
                    // To Change the filter                    
                    cyreVexHelper objHelper = new cyreVexHelper(vsoApplication);
                    objHelper.ConnectFilterWizard(true);
                    return;
                }
                else
                {
                    MessageBox.Show(cyreVex.ServerDataAddIn.Properties.Settings.Default.NoFilterAvailable, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    return;
                }
            }
            catch (vaCustomException customErr)
            {
                customErr.AddTrace(mClassName, "mnuChangeFilter_Click");
                ErrorLog.AddLogEntry(customErr, MessageType.Critical, true);
                MessageBox.Show(customErr.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
        }

        protected void mnuRefreshData_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                // The filter is checked first; refreshing then passes true, which refreshes the
                // pane rather than populating it again.
                if (IsvalidFilterAvailable())
                {
                    System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                    ConnectToServerData(true);

                }
            }
            catch (vaCustomException customErr)
            {
                customErr.AddTrace(mClassName, "mnuRefreshData_Click");
                ErrorLog.AddLogEntry(customErr, MessageType.Critical, true);
                MessageBox.Show(customErr.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            catch (Exception err)
            {
                vaCustomException customError = new vaCustomException(err, mClassName, "mnuRefreshData_Click");
                ErrorLog.AddLogEntry(err, MessageType.Critical, true);
                MessageBox.Show(customError.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        protected void mnuGenerateDiagram_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                if (IsvalidFilterAvailable())
                {
                    // With no server type configured, the user chooses between generating from the
                    // existing filter and going back to enter server data.
                    if (Utilities.GetServerDefaultXMLFilter().SelectNodes("/cyreVex/va-servertype").Count == 0)
                    {
                        // The dialog's default button is No, so pressing Enter takes the path that
                        // enters server data.
                        DialogResult dbResult = MessageBox.Show("Server data not found. Click 'Yes' to continue with the previous filter criteria, click 'No' to enter the server data and then set the filter using the Select Data option, then try again.", "Confirm Generate Diagram", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                        if (dbResult == System.Windows.Forms.DialogResult.Yes)
                        {
                            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                            cyreVexHelper objHelper = new cyreVexHelper(vsoApplication);
                            // Order matters: the load screen, then the diagram, then the external
                            // data window; the wizard filter is then saved into the document, and
                            // the first page is shown (the Pages collection starts at 1).
                            objHelper.displayLoadScreen(cyreVexHelper.FilterXML);
                            objHelper.GenerateDiagram();
                            objHelper.CallingExternalDataWindow();
                            objHelper.SetDocumentXml(vsoApplication.ActiveDocument, cyreVexHelper.WizardFilterXML);
                            vsoApplication.ActiveWindow.Page = vsoApplication.ActiveDocument.Pages[1];

                        }
                        else
                        {
                            // Otherwise the server form opens without a document, and then the Set
                            // Filter handler runs, which checks the server configuration again.
                            using (frmServerInfo frmserverInfo = new frmServerInfo())
                            {
                                frmserverInfo.ShowDialog();
                            }

                            // Open Filter
                            this.mnuSetFilter_Click(Ctrl, ref CancelDefault);
                        }
                    }
                    else
                    {
                        // The same sequence as the Yes path, used when server types are
                        // configured.
                        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                        cyreVexHelper objHelper = new cyreVexHelper(vsoApplication);
                        objHelper.displayLoadScreen(cyreVexHelper.FilterXML);
                        objHelper.GenerateDiagram();
                        objHelper.CallingExternalDataWindow();
                        objHelper.SetDocumentXml(vsoApplication.ActiveDocument, cyreVexHelper.WizardFilterXML);
                        vsoApplication.ActiveWindow.Page = vsoApplication.ActiveDocument.Pages[1];
                    }
                }

            }
            catch (vaCustomException customErr)
            {
                customErr.AddTrace(mClassName, "mnuGenerateDiagram_Click");
                ErrorLog.AddLogEntry(customErr, MessageType.Critical, true);
                MessageBox.Show(customErr.CustomMessage, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Auto update the shape data by refresh the shape
        /// </summary> 
        protected void mnuAutoRefresh_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // For config menu set the state and update the UI           
            if (Ctrl.State == MsoButtonState.msoButtonDown)
            {
                timer.StopTimer();
                mnuAutoRefresh.State = (short)VisUIButtonState.visButtonUp;
                vsoUIObject.UpdateUI();
            }
            else
            {
                // Turning it on refreshes once right away, presses the button, and then starts the
                // timer with the interval in seconds from the settings.
                if (IsvalidFilterAvailable())
                {
                    this.ConnectToServerData(true);
                    mnuAutoRefresh.State = (short)VisUIButtonState.visButtonDown;
                    vsoUIObject.UpdateUI();
                    timer.SetInterval = cyreVex.ServerDataAddIn.Properties.Settings.Default.TimerIntervalInSeconds;
                    timer.StartTimer();
                }
            }
        }

        protected void mnuHelp_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // The help file is opened through the shell with its default viewer, and only when it
            // exists on disk.
            if (File.Exists(Utilities.AddinHelpFile))
            {
                try
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(Utilities.AddinHelpFile);
                    Process proc = new Process();
                    proc.StartInfo.FileName = fileInfo.FullName;
                    proc.Start();
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    // Only this native error code shows a message about the viewer; any other
                    // Win32 error from starting the process is ignored.
                    if (ex.NativeErrorCode == 1155)
                    {
                        MessageBox.Show(Utilities.GetResourceString("PDF_Viewer_Error"), Utilities.GetResourceString("MessageBoxCaption"), MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                    }
                }
            }
            else
            {
                // The missing help file's path is put into the resource message using the current
                // culture.
                MessageBox.Show(String.Format(System.Globalization.CultureInfo.CurrentCulture, Utilities.GetResourceString("Invalid_HelpFIle"), Utilities.AddinHelpFile), Utilities.GetResourceString("MessageBoxCaption"), MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Opens setting options to Auto refresh the server data
        /// </summary> 
        protected void mnuSettings_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // The modal settings form may change the interval; after it closes, the timer, if it
            // exists, takes on the new value.
            using (AddInSettings frmAddInSettings = new AddInSettings())
            {
                frmAddInSettings.ShowDialog();
            }
            if (timer != null)
            {
                timer.SetInterval = cyreVex.ServerDataAddIn.Properties.Settings.Default.TimerIntervalInSeconds;
            }
        }


        /// <summary>
        /// Method to handle the mnuAbout_Click event, Shows About Form
        /// </summary> 
        protected void mnuAbout_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // Show About form.
            using (AboutForm aboutForm = new AboutForm())
            {
                // The About form is shown modally and disposed when it closes.
                aboutForm.ShowDialog();
            }
        }
        #endregion Main Menu events

        #region Methods
        /// <summary>
        /// Method to check weather filter exists or not before performing
        /// any operations.
        /// </summary> 
        private bool IsvalidFilterAvailable()
        {
            // When no filter is loaded yet, it is read from the active document's stored element
            // and cached in the static FilterXML for later actions.
            cyreVexHelper objHelper = new cyreVexHelper(vsoApplication);
            XMLHelper xmlHelper = new XMLHelper();

            if (cyreVexHelper.FilterXML == null)
            {
                if (IsFilterExists())
                {
                    // The stored filter is converted into the format that the later actions read
                    // from FilterXML.
                    cyreVexHelper.FilterXML = xmlHelper.GetFilterFromPersistedXML(objHelper.GetPersistedFilter());
                    return true;
                }
                else
                {
                    // When neither a loaded nor a stored filter exists, the user is asked to
                    // select one and false is returned.
                    MessageBox.Show(cyreVex.ServerDataAddIn.Properties.Settings.Default.SelectFilter, "Visio Add-In for System Center", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    return false;
                }
            }
            // An already loaded filter is accepted without looking at the active document.
            return true;
        }

        /// <summary>
        /// Method to detect that filter exist previously or not.
        /// </summary> 
        private bool IsFilterExists()
        {
            // With no active document this returns false; otherwise it reports whether the filter
            // element is stored in that document.
            if (vsoApplication.ActiveDocument != null)
            {
                if (vsoApplication.ActiveDocument.get_SolutionXMLElementExists(strFilterXmlName))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        #endregion Methods
    }
}
