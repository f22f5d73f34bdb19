/*
 * Links a Visio application to server data. It loads a DataSet of server details from a filter XML
 * document, then loads each non-empty table into the active document's data recordsets, opens the
 * linked-data window, or passes the data to a diagram generator. displayLoadScreen fills the
 * _dsWebData field, so it must run before populateDataPane, RefreshDataPane or GenerateDiagram.
 * The user's chosen filter can be stored in the document's solution XML and read back later, and a
 * URL is kept in a Settings.xml file under the user's application data folder. Each public method
 * except the constructor and properties adds a trace entry to a vaCustomException it catches, or
 * wraps any other exception in a new one.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using Vis = Microsoft.Office.Interop.Visio;
using System.Data;
using Microsoft.Office.Interop.Visio;
using cyreVex.ServerDataAddIn.Properties;
using cyreVex.ExceptionHandler;
using System.IO;


namespace cyreVex.ServerDataAddIn
{
    /// <summary>
    /// Each instance is tied to one Visio application and holds the server data loaded for it. The
    /// filter documents and the change flag are static, so all instances share them.
    /// </summary>
    public class cyreVexHelper
    {

        #region variables
        /// <summary>
        /// Window ID checked in CallingExternalDataWindow to decide whether the command button must
        /// be run.
        /// </summary>
        private const int externalDataPaneID = 2044;
        /// <summary>
        /// Server data loaded by displayLoadScreen, with one table per recordset. It stays null
        /// until that call, and the methods that read it fail until then.
        /// </summary>
        private DataSet _dsWebData;
        private Vis.Application vsoApplication;
        /// <summary>
        /// Root element that SetDocumentXml fills with the Name and ServerFilter attributes.
        /// </summary>
        private const string strFilterXmlElement = "<SolutionXML/>";
        /// <summary>
        /// Key under which the filter is stored in and read from the document's solution XML. It is
        /// also written as the Name attribute.
        /// </summary>
        private const string strFilterXmlName = "ServerDataFilter";
        private const string nameAttribute = "Name";
        /// <summary>
        /// Static, so one value is shared across all instances in the process. In this class it is
        /// touched only through the FilterXML property.
        /// </summary>
        private static XmlDocument filterXML;
        private static XmlDocument wizardFilterXML;
        private const string mClassName = "cyreVexHelper";
        /// <summary>
        /// Static flag shared by all instances. In this class it is only set and read through
        /// ServerListChanged.
        /// </summary>
        private static bool serverListChanged;

        #endregion

        #region PublicProperties

        public static bool ServerListChanged
        {
            set { serverListChanged = value; }
            get { return serverListChanged; }
        }

        #endregion

        #region Constructor

        public cyreVexHelper(Vis.Application vApp)
        {
            vsoApplication = vApp;            
        }

        #endregion

        #region PublicMethods

        /// <summary>
        /// Queries the server with the given filter and replaces _dsWebData with the result. It
        /// shows no screen itself; it only sets the wait cursor while the query runs.
        /// </summary>
        public void displayLoadScreen(XmlDocument FilterXML)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                _dsWebData = Utilities.GetServerDetails(FilterXML);
            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "displayLoadScreen");
                throw vEx;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "displayLoadScreen");
            }
            finally
            {
                // Runs on success and failure alike, so the cursor is never left as the wait
                // cursor.
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns the URL stored in Settings.xml. It returns an empty string if the file does not
        /// exist or has no appSettings/url element.
        /// </summary>
        public static string GetUrl()
        {
            string url = string.Empty;
            try
            {
                string appsettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                    "\\Visio Add-In for System Center\\Settings.xml";

                if (File.Exists(appsettingsPath))
                {
                    XmlDocument xmlSettings = new XmlDocument();
                    // Setting the resolver to null means Load resolves no external DTDs or
                    // entities.
                    xmlSettings.XmlResolver = null;
                    xmlSettings.Load(appsettingsPath);
                    XmlNodeList ListNodes = xmlSettings.SelectNodes("appSettings/url");

                    // If several url elements match, the last one wins, because each pass
                    // overwrites url.
                    foreach (XmlNode urlNode in ListNodes)
                    {
                        // Reads the first attribute of the element, whatever its name.
                        url = urlNode.Attributes[0].Value;
                    }
                }
            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "GetUrl");
                throw vEx;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "GetUrl");
            }

            return url;
        }
        
        /// <summary>
        /// Writes the URL into the first attribute of every appSettings/url element and saves the
        /// file. If Settings.xml is missing, nothing is created or written.
        /// </summary>
        public static void SetUrl(string url)
        {
            try
            {
                string appsettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                    "\\Visio Add-In for System Center\\Settings.xml";

                if (File.Exists(appsettingsPath))
                {
                    XmlDocument xmlSettings = new XmlDocument();
                    xmlSettings.XmlResolver = null;
                    xmlSettings.Load(appsettingsPath);
                    XmlNodeList ListNodes = xmlSettings.SelectNodes("appSettings/url");

                    foreach (XmlNode urlNode in ListNodes)
                    {
                        urlNode.Attributes[0].Value = url;
                    }

                    // The save happens only after all matching nodes are updated. If the file has
                    // no url element, it is saved unchanged.
                    xmlSettings.Save(appsettingsPath);
                }                
            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "SetUrl");
                throw vEx;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "SetUrl");
            }
        }

        /// <summary>
        /// The filter wizard helps the user to connect to the server and decide what data to retrieve from the server.
        /// Based on the selection the filter XML is generated (filterXML) which is then used to retrieve data from server.
        /// </summary>
        /// <param name="IsChangeFilter"></param>
        public void ConnectFilterWizard(bool IsChangeFilter)
        {
            // In change mode the wizard gets an empty document. Otherwise it gets the server's
            // default filter.
            try
            {
                XmlDocument mFilterXml = new XmlDocument();
                if(!IsChangeFilter)
                {
                    mFilterXml = Utilities.GetServerDefaultXMLFilter();
                    // With no default filter available, the method returns quietly and the wizard
                    // is not shown.
                    if(mFilterXml==null)
                    {
                        return;
                    }
                }
                // The wizard gets this helper and the Visio application so it can call back into
                // them. The using block disposes the dialog after ShowDialog returns.
                using (FilterXMLWizard wizardDiag = new FilterXMLWizard(mFilterXml, this, vsoApplication, IsChangeFilter))
                {
                    wizardDiag.SuspendLayout();
                    // Show the dialog.
                    wizardDiag.ShowDialog();
                    wizardDiag.ResumeLayout();
                }
            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "ConnectFilterWizard");
                throw vEx;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "ConnectFilterWizard");
            }
        }
        /// <summary>
        /// Static, so every helper instance and every caller sees the same filter document.
        /// </summary>
        public static XmlDocument FilterXML 
        {
            set{filterXML=value;} 
            get{return filterXML;}
        }
        public static XmlDocument WizardFilterXML
        {
            set { wizardFilterXML = value; }
            get { return wizardFilterXML; }
        }


        /// <summary>
        /// launches the Visio data window when an object has been selected in the Visio canvas
        /// </summary> 
        public void CallingExternalDataWindow()
        {
            // Finds the command bar whose caption comes from the MenuCaptionView setting, then
            // finds the linked-data command button in it.
            try
            {
                Cursor.Current = Cursors.WaitCursor;          
                Microsoft.Office.Core.CommandBars cmdBars = vsoApplication.CommandBars;
                Microsoft.Office.Core.CommandBar cmdBar = cmdBars[Properties.Settings.Default.MenuCaptionView];
                VisUICmdEnum enumCmd = VisUICmdEnum.visCmdWindowLinkedData;
                // The button is found by its command ID; Controls takes a position or a caption.
                Microsoft.Office.Core.CommandBarButton cmdBtn = (Microsoft.Office.Core.CommandBarButton)cmdBar.FindControl(Type.Missing, (int)enumCmd, Type.Missing, Type.Missing, Type.Missing);
                // The button runs only when the window is hidden, so calling this while the window
                // is open leaves it as it is.
                if (!vsoApplication.ActiveWindow.Windows.get_ItemFromID(externalDataPaneID).Visible)
                {
                    cmdBtn.Execute();
                }
            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "CallingExternalDataWindow");
                throw vEx;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "CallingExternalDataWindow");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Populates the External Data Pane with the data pulled from the server
        /// </summary>
        public void populateDataPane()
        {
            // For each non-empty table in _dsWebData, converts it to XML and either refreshes the
            // document's recordset with the same name or adds a new recordset.
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string strData = string.Empty;
                bool blnFound = false;
                int index = 0;
                int tbCount = _dsWebData.Tables.Count;
                // Counted once, before the loop, so a recordset added for one table is not
                // searched for a later table in the same call.
                int datRecCount = vsoApplication.ActiveDocument.DataRecordsets.Count;

                for (int i = 0; i < tbCount; i++)
                {
                    // Empty tables are skipped and create no recordset.
                    if (_dsWebData.Tables[i].Rows.Count > 0)
                    {
                        strData = Utilities.ConvertAdoRecordsetToXML(_dsWebData.Tables[i]);

                        //Check for the presence of a DataRecordset                    
                        if (datRecCount > 0)
                        {
                            // Visio collections start at 1, so j runs from 1 to the count
                            // inclusive. Example: with recordsets "A" and "B" and table "B", j=1
                            // fails, j=2 matches, and index becomes 2.
                            for (int j = 1; j <= datRecCount; j++)
                            {
                                if (vsoApplication.ActiveDocument.DataRecordsets[j].Name == _dsWebData.Tables[i].TableName)
                                {
                                    blnFound = true;
                                    index = j;
                                    break;
                                }
                                else
                                {
                                    blnFound = false;
                                }
                            }
                        }

                        //Check for the importance of blnFound 
                        //If it is true then the recordset has been found, refresh else add from XML
                        if (blnFound)
                        {
                            vsoApplication.ActiveDocument.DataRecordsets[index].RefreshUsingXML(strData);
                        }
                        else
                        {
                            // With no recordset of that name, a new one is added with options 0
                            // and is named after the table. A later call can then find and refresh
                            // it.
                            vsoApplication.ActiveDocument.DataRecordsets.AddFromXML(strData, 0, _dsWebData.Tables[i].TableName);
                        }
                    }
                }
            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "populateDataPane");
                throw vEx;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "populateDataPane");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Refreshes the Data in the External Data Pane with the new data pulled from the server.
        /// </summary>
        public void RefreshDataPane()
        {
            // Unlike populateDataPane, this only refreshes existing recordsets whose name matches
            // a non-empty table. Tables with no match are skipped, not added.
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string strData = string.Empty;
                int tbCount = _dsWebData.Tables.Count;
                int datRecCount = vsoApplication.ActiveDocument.DataRecordsets.Count;

                for (int i = 0; i < tbCount; i++)
                {
                    if (_dsWebData.Tables[i].Rows.Count > 0)
                    {
                        strData = Utilities.ConvertAdoRecordsetToXML(_dsWebData.Tables[i]);

                        //Check for the presence of a DataRecordset                    
                        for (int j = 1; j <= datRecCount; j++)
                        {
                            if (vsoApplication.ActiveDocument.DataRecordsets[j].Name == _dsWebData.Tables[i].TableName)
                            {
                                vsoApplication.ActiveDocument.DataRecordsets[j].RefreshUsingXML(strData);
                            }
                        }
                    }
                }               
            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "RefreshDataPane");
                throw vEx;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "RefreshDataPane");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// The entire diagram is recreated / reconnected to the server.
        /// </summary>
        public void GenerateDiagram()
        {
            // Passes the loaded DataSet to DiagramGenerator, which builds the document.
            // displayLoadScreen must have run first.
            try
            {
                DiagramGenerator diaGen = new DiagramGenerator(vsoApplication, _dsWebData);
                diaGen.CreateDocument();
            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "GenerateDiagram");
                throw vEx;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "GenerateDiagram");
            }
        }

        /// <summary>
        /// This is used to be persist user selected filter criteria to document 
        /// </summary>
        /// <param name="targetDocument"></param>
        /// <param name="serverFilter"></param>
        public void SetDocumentXml(Vis.Document targetDocument, XmlDocument serverFilter)
        {
            // Stores the filter as <SolutionXML Name="ServerDataFilter" ServerFilter="..."/> under
            // the ServerDataFilter key, so GetPersistedFilter can read it back.
            XmlDocument selectedServers = new XmlDocument();

            // A null document or filter returns quietly and nothing is written.
            if (targetDocument == null || serverFilter == null)
            {
                return;
            }

            try
            {
                Cursor.Current = Cursors.WaitCursor;



                selectedServers.LoadXml(strFilterXmlElement);
                XmlElement fromServerXmlElement = selectedServers.DocumentElement;
                XmlAttribute xmlAttribute;
                // The whole filter document goes into one attribute value. XmlAttribute escapes
                // its markup, and GetPersistedFilter reverses this by parsing the attribute value.
                string serverFilterXML = serverFilter.OuterXml;

                // The name is a non-empty constant, so this branch always runs.
                if (strFilterXmlName.Length > 0)
                {
                    xmlAttribute = selectedServers.CreateAttribute(nameAttribute);
                    xmlAttribute.Value = strFilterXmlName;
                    fromServerXmlElement.Attributes.Append(xmlAttribute);

                    xmlAttribute = selectedServers.CreateAttribute("ServerFilter");
                    xmlAttribute.Value = serverFilterXML;
                    fromServerXmlElement.Attributes.Append(xmlAttribute);
                }
                // Any filter already stored under this name is replaced.
                targetDocument.set_SolutionXMLElement(strFilterXmlName, selectedServers.InnerXml);

            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "SetDocumentXml");
                throw vEx;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "SetDocumentXml");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
           
        }

        /// <summary>
        /// This function is used to retrieve the persisted filter from the document.
        /// If the ServerDataFilter XML element is not found 
        /// a null value is returned 
        /// </summary>
        /// <returns></returns>
        public XmlDocument GetPersistedFilter()
        {
            // Reverses SetDocumentXml. It parses the stored element, takes its ServerFilter
            // attribute, and loads that text as the filter document.
            try
            {
                XmlDocument returnDoc = new XmlDocument();
                returnDoc.XmlResolver = null;

                Cursor.Current = Cursors.WaitCursor;

                string elementXml = string.Empty;
                // Returns null when no document is open, or when the document has no stored
                // filter. Callers must check for null.
                if (vsoApplication.ActiveDocument == null)
                {
                    return null;
                }
                if (vsoApplication.ActiveDocument.SolutionXMLElementExists[strFilterXmlName])
                {
                    elementXml = vsoApplication.ActiveDocument.SolutionXMLElement[strFilterXmlName];                    
                }
                else
                {
                    return null;
                }

                XmlDocument tempDoc = new XmlDocument();
                tempDoc.XmlResolver = null;
                tempDoc.LoadXml(elementXml);

                XmlElement fromServerXmlElement = tempDoc.DocumentElement;
                XmlAttributeCollection attrCol = fromServerXmlElement.Attributes;
                string serverFilter = string.Empty;
                // Scans all attributes by name, so the order in which they were written does not
                // matter.
                for (int i = 0; i < attrCol.Count; i++)
                {
                    if (attrCol[i].Name == "ServerFilter")
                    {
                        serverFilter = attrCol[i].Value;
                    }
                }
                // A stored value that is not well-formed XML makes LoadXml throw. The exception
                // reaches the caller wrapped in vaCustomException.
                returnDoc.LoadXml(serverFilter);

                return returnDoc;
            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "GetPersistedFilter");
                throw vEx;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "GetPersistedFilter");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        #endregion
    }
}
