/*
 * Pulls monitoring data from SCOM management groups into a DataSet, driven by a filter XML
 * document and by a local configuration file of supported fields. GetData first checks every
 * requested field, and any listed filter attributes, against that file and throws on any mismatch.
 * It then connects to each SCOM server in the filter, which stores the connection in mg, and
 * createData builds one table per requested field through getAlert, getComputers or
 * getDiscoveredInventory. Those getters read mg, so they only work after vaConnectServer has run.
 * Each server's tables are merged into one DataSet, optionally with sample rows, and failures
 * leave as vaCustomException.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Security;
using System.Xml;
using System.Data;
using Microsoft.EnterpriseManagement;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.Monitoring;
using cyreVex.ExceptionHandler;

namespace cyreVex.Providers
{
    /// <summary>
    /// Summary description for SCOMProvider
    /// </summary>
    public class SCOMProvider : ServerProvider
    {
        #region Declaration    
    
        /// <summary>
        /// Path of the XML file that lists supported SCOM fields and their filter attributes,
        /// relative to the application base directory. It is reloaded on every check and table
        /// build, and GetSchema returns it whole.
        /// </summary>
        string configfilepath = AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.AppSettings["SCOMConfig"];
        const string mClassName = "SCOMProvider";
        /// <summary>
        /// Set by vaConnectServer and read by the three table getters; each new server connection
        /// replaces it.
        /// </summary>
        ManagementGroup mg;
        /// <summary>
        /// Shared result: createData replaces it with a fresh DataSet for each server, then GetData
        /// overwrites it with the merged set and returns it.
        /// </summary>
        DataSet _dsCurrentDataset;
        /// <summary>
        /// Set by both support checks; it only ends true, since every false path throws.
        /// </summary>
        bool _vaIsSupported;
        #endregion

        #region Constructor

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
        }

        #endregion

        #region "Private Helper Function"

        /// <summary>
        /// Returns true only when each requested SCOM field has a matching fieldname in the
        /// configuration file; otherwise it throws instead of returning false. The comparison is
        /// case-sensitive. A field with child nodes also has its filter attributes checked by
        /// vaAttributesCheck, which throws on its own. Example: a filter asking for Alert and Foo
        /// against a configuration listing only Alert gives 1 match for 2 fields and throws. A
        /// field repeated in the filter is counted once per copy.
        /// </summary>
        private bool IsSCOMSupported(XmlDocument FilterXML)
        {
            //Verify the given configuration is supported by SCOM Library attached
            try
            {
                ArrayList vaSupportedfields = new ArrayList();
                XmlNodeList vaConfigFields;

                XmlNodeList FilterXML_Fields = FilterXML.SelectNodes("/cyreVex/va-servertype[@type = 'SCOM']/va-filter/va-field");
                if (FilterXML_Fields.Count == 0)
                {
                    // Caught by the vaCustomException handler below, which adds this method to the
                    // trace before rethrowing.
                    throw new vaCustomException("No fields are Selected.");
                }
                foreach (XmlNode vafields in FilterXML_Fields)
                {
                    XmlDocument configFile = new XmlDocument();
                    // The file is reloaded for each requested field, so a missing file fails on
                    // the first field as a FileNotFoundException.
                    configFile.Load(configfilepath);
                    vaConfigFields = configFile.SelectNodes("/configuration/va-servertype[@type='SCOM']/va-field");

                    foreach (XmlNode configFields in vaConfigFields)
                    {
                        if (vafields.Attributes.GetNamedItem("fieldname").Value == configFields.Attributes.GetNamedItem("fieldname").Value)
                        {
                            vaSupportedfields.Add(vafields.Attributes.GetNamedItem("fieldname").Value.ToString());
                            if (vafields.HasChildNodes)
                            {
                                vaAttributesCheck(vafields.Attributes.GetNamedItem("fieldname").Value.ToString(), FilterXML);
                            }
                            // Stops at the first match, so a field listed twice in the
                            // configuration file counts only once.
                            break;
                        }
                    }
                }
                if (FilterXML_Fields.Count == vaSupportedfields.Count)
                {
                    _vaIsSupported = true;
                }
                else
                {
                    _vaIsSupported = false;
                    throw new vaCustomException("Not Supported by current version of SCOM.");
                }
            }
            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "IsSCOMSupported");
                throw ex;
            }
            catch (FileNotFoundException ex)
            {
                throw new vaCustomException(ex, mClassName, "IsSCOMSupported");
            }
            catch (Exception ex)
            {

                throw new vaCustomException(ex, mClassName, "IsSCOMSupported");
            }
            return _vaIsSupported;
        }



        /// <summary>
        /// Reads the XML file named by the SampleFilePath setting into a DataSet and returns its
        /// first table; a file that yields no table throws.
        /// </summary>
        private DataTable SampleData()
        {

            string vaFilePath = AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.AppSettings["SampleFilePath"];

            DataSet objDs = new DataSet();
            objDs.ReadXml(vaFilePath);
            return objDs.Tables[0];

        }

        /// <summary>
        /// Matches each va-filterattribute under the named filter field against that field's
        /// entries in the configuration file, by filtername and case-sensitively; any unmatched
        /// attribute throws. A field with no filter attributes gives 0 against 0 and passes. The
        /// field name is placed between single quotes in both XPath queries, so it must not contain
        /// a quote.
        /// </summary>
        private bool vaAttributesCheck(string vaFieldName, XmlDocument FilterXML)
        {
            try
            {
                XmlNodeList vaConfigAttributeFields;
                ArrayList vaSupportedAttributefields = new ArrayList();

                XmlDocument configFile = new XmlDocument();
                XmlNodeList FilterXML_Attributes = FilterXML.SelectNodes("/cyreVex/va-servertype[@type = 'SCOM']/va-filter/va-field[@fieldname='" + vaFieldName + "']/va-filterattribute");

                //------Read Fields from Configuration File-------
                foreach (XmlNode vaAttributes in FilterXML_Attributes)
                {
                    configFile.Load(configfilepath);
                    vaConfigAttributeFields = configFile.SelectNodes("/configuration/va-servertype[@type='SCOM']/va-field[@fieldname='" + vaFieldName + "']/va-filterattribute");

                    foreach (XmlNode configAttributes in vaConfigAttributeFields)
                    {
                        if (vaAttributes.Attributes.GetNamedItem("filtername").Value.ToString() == configAttributes.Attributes.GetNamedItem("filtername").Value.ToString())
                        {
                            vaSupportedAttributefields.Add(vaAttributes.Attributes.GetNamedItem("filtername").Value.ToString());
                            break;
                        }
                    }
                }
                if (FilterXML_Attributes.Count == vaSupportedAttributefields.Count)
                {
                    _vaIsSupported = true;
                }
                else
                {
                    _vaIsSupported = false;
                    throw new vaCustomException("Not Supported by current version of SCOM.");
                }
            }
            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "vaAttributesCheck");
                throw ex;
            }
            catch (FileNotFoundException ex)
            {
                throw new vaCustomException(ex, mClassName, "vaAttributesCheck");
            }
            catch (Exception ex)
            {

                throw new vaCustomException(ex, mClassName, "vaAttributesCheck");
            }
            return _vaIsSupported;
        }


        #endregion

        #region Public Functions
        /// <summary>
        /// Runs the support check, then walks every va-servers node and uses only those whose
        /// parent va-servertype has type SCOM, with the node's id as the server to connect to.
        /// Servers are handled one after another, each replacing the connection before its tables
        /// are built. With no SCOM servers the result is an empty DataSet. A FileNotFoundException
        /// that reaches this level, as from the sample file, is reported as a missing configuration
        /// file.
        /// </summary>
        public override DataSet GetData(XmlDocument FilterXML)
        {
            try
            {
                //For Verifying the Given Configuration is supported by the underlying library
                if (IsSCOMSupported(FilterXML))
                {
                    XmlNodeList FilterXML_Servers = FilterXML.SelectNodes("/cyreVex/va-servertype/va-servers");

                    DataSet objDataSet = new DataSet();
                    foreach (XmlNode vaServer in FilterXML_Servers)
                    {
                        string vaConnection = vaServer.Attributes.GetNamedItem("id").Value.ToString();

                        // A va-servers node whose parent has no type attribute throws here and
                        // ends the whole call.
                        if (vaServer.ParentNode.Attributes.GetNamedItem("type").Value.ToString() == "SCOM")
                        {
                            // Each SCOM server's tables are merged into the result, so rows of
                            // tables with the same name add up across servers.
                            vaConnectServer(vaConnection);
                            objDataSet.Merge(createData(FilterXML));
                        }
                    }
                    // Assigned after the loop because each createData call replaced the field with
                    // only that server's set.
                    _dsCurrentDataset = objDataSet;

                }
                else
                {
                    throw new vaCustomException("Not Supported by current version of SCOM.");
                }

                //To Append sample Data when it is enabled in the configuration
                bool samplereq = ConfigurationManager.AppSettings["SampleRequired"].ToUpper() == "TRUE";
                // The SampleRequired setting must exist, since reading it as null throws and ends
                // the call; TRUE in any casing turns the sample on, and its table merges by name
                // into the result.
                if (samplereq)
                {
                    _dsCurrentDataset.Merge(SampleData());
                }

            }
            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "GetData");
                throw ex;
            }
            catch (FileNotFoundException ex)
            {
                throw new vaCustomException(ex, mClassName, "GetData", "Configuration File is Missing.");
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "GetData");
            }
           
            return _dsCurrentDataset;
        }


        /// <summary>
        /// Builds one table per requested SCOM field from the current connection in mg, matching
        /// field names without regard to case. Requesting the same field twice adds a second table
        /// with the same name, which the DataSet rejects, so the call fails. A field that the
        /// configuration file accepts but that is not one of these three reaches the default case
        /// and throws.
        /// </summary>
        private DataSet createData(XmlDocument FilterXML)
        {
            try
            {
                XmlNodeList FilterXML_Fields = FilterXML.SelectNodes("/cyreVex/va-servertype[@type='SCOM']/va-filter/va-field");
                DataTable objDataTable = new DataTable();
                // A new result set per server; GetData merges them.
                _dsCurrentDataset = new DataSet();

                foreach (XmlNode vaFilter in FilterXML_Fields)
                {
                    string vaFieldName = vaFilter.Attributes.GetNamedItem("fieldname").Value.ToString();

                    switch (vaFieldName.ToUpper())
                    {
                        case "ALERT":
                            objDataTable = getAlert();
                            _dsCurrentDataset.Tables.Add(objDataTable);
                            break;
                        case "COMPUTERS":
                            objDataTable = getComputers();
                            _dsCurrentDataset.Tables.Add(objDataTable);
                            break;
                        case "DISCOVEREDINVENTORY":
                            objDataTable = getDiscoveredInventory();
                            _dsCurrentDataset.Tables.Add(objDataTable);
                            break;
                        default:
                            throw new vaCustomException("Not Supported by Current Version of SCOM Server");
                    }
                }
            }

            //------Custom Exception Handling---------
            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "createData");
                throw ex;
            }
            catch (FileNotFoundException ex)
            {
                throw new vaCustomException(ex, mClassName, "createData", "Configuration File is Missing.");
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "createData");
            }

            return _dsCurrentDataset;
        }

        /// <summary>
        /// Opens a management group connection to serverName with credentials from the SCOM
        /// connection string. That string must hold at least three semicolon-separated parts, in
        /// the order Domain=, UserName=, password=, and the prefixes are removed by case-sensitive
        /// Replace. Example: Domain=D;UserName=U;password=P gives domain D, user U and password P.
        /// Fewer parts, or no SCOM connection string, throw and are reported as a failed
        /// connection.
        /// </summary>
        private void vaConnectServer(string serverName)
        {
            try
            {
                ManagementGroupConnectionSettings ManagementGroupConnectionSetting = new ManagementGroupConnectionSettings(serverName);
                string vaConnectionString = ConfigurationManager.ConnectionStrings["SCOM"].ConnectionString;
                string[] vaConnectionArrays = vaConnectionString.Split(";".ToCharArray());
                ManagementGroupConnectionSetting.Domain = vaConnectionArrays[0].Replace("Domain=", "");
                ManagementGroupConnectionSetting.UserName = vaConnectionArrays[1].Replace("UserName=", "");

                // The password is copied character by character because the connection settings
                // take it as a SecureString.
                SecureString pwd = new SecureString();
                string vaPassword = vaConnectionArrays[2].Replace("password=", "");

                for (int i = 0; i < vaPassword.Length; i++)
                {
                    pwd.AppendChar(vaPassword[i]);
                }
                ManagementGroupConnectionSetting.Password = pwd;
                mg = new ManagementGroup(ManagementGroupConnectionSetting);

            }

            //------Custom Exception Handling---------

            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "vaConnectServer");
                throw ex;
            }
            catch (ConfigurationErrorsException ex)
            {
                throw new vaCustomException(ex, mClassName, "vaConnectServer", "User doesnot have access Permission");
            }
            catch (Exception ex)
            {

                throw new vaCustomException(ex, mClassName, "vaConnectServer", "Connection cannot be established with SCOM Server.");
            }
        }

        /// <summary>
        /// Lists every alert of every computer the connection knows, one row per alert. The columns
        /// come from the Alert field's filter attributes in the configuration file, in file order.
        /// Each row supplies six values by position: computer display name, alert name, resolution
        /// state, maintenance mode, time raised, and time resolved minus time raised. The
        /// configuration therefore needs at least six attributes, or adding a row throws; extra
        /// columns stay empty. mg must already be set by vaConnectServer. When nothing is found,
        /// one row with No data found in its first column is returned.
        /// </summary>
        public DataTable getAlert()
        {
            DataTable objDataTable = new DataTable("SCOM-Computer-Alert");
            try
            {
                ArrayList objArray = new ArrayList();
                ReadOnlyCollection<Microsoft.EnterpriseManagement.Monitoring.PartialMonitoringObject> _monitoringobject;

                MonitoringClass _monitoringclass;
                DataTable vaTable = new DataTable();

                //------Retrieve all the computers as monitoringobject-----
                _monitoringclass = mg.GetMonitoringClass(SystemMonitoringClass.Computer);
                _monitoringobject = mg.GetPartialMonitoringObjects(_monitoringclass);

                XmlDocument configFile = new XmlDocument();
                configFile.Load(configfilepath);
                XmlNodeList vaConfigAttributeFields = configFile.SelectNodes("/configuration/va-servertype[@type='SCOM']/va-field[@fieldname='Alert']/va-filterattribute");

                //------Read Fields from Configuration File-------
                foreach (XmlNode vaAttributes in vaConfigAttributeFields)
                {
                    vaTable.Columns.Add(vaAttributes.Attributes.GetNamedItem("filtername").Value.ToString());
                }

                //------Reading the Monitoring Object----------
                foreach (PartialMonitoringObject objmonitoringobject in _monitoringobject)
                {
                    ReadOnlyCollection<MonitoringAlert> monitoringAlertObjList;

                    //-------Read the Monitoring Alerts per every Monitoring Object-------
                    monitoringAlertObjList = objmonitoringobject.GetMonitoringAlerts();
                    foreach (MonitoringAlert vaAlert in monitoringAlertObjList)
                    {
                        vaTable.Rows.Add(objmonitoringobject.DisplayName, vaAlert.Name, vaAlert.ResolutionState, vaAlert.MonitoringObjectInMaintenanceMode, vaAlert.TimeRaised, vaAlert.TimeResolved - vaAlert.TimeRaised);
                    }
                }
                // Merge copies the configured columns and the rows into the named table, so the
                // result carries the name under which GetData merges tables across servers.
                objDataTable.Merge(vaTable);
            }
            //------Custom Exception Handling---------
            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "getAlert");
                throw ex;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "getAlert");
            }

            if (objDataTable.Rows.Count == 0)
            {
                objDataTable.Rows.Add("No data found");
            }

            return objDataTable;
        }

        /// <summary>
        /// Lists every computer of the connection, one row each: name, health state, maintenance
        /// mode, managed flag and management group name. These are placed by position into the
        /// columns named by the Computers field's filter attributes, so the configuration needs at
        /// least five of them. Like getAlert, it needs mg set first and returns a single No data
        /// found row when empty.
        /// </summary>
        public DataTable getComputers()
        {
            DataTable objDataTable = new DataTable("SCOM-Computer-HealthState");
            try
            {
                DataTable vaTable = new DataTable();
                ReadOnlyCollection<Microsoft.EnterpriseManagement.Monitoring.PartialMonitoringObject> _monitoringobject;

                //------Retrieve all the computers as monitoringobject-------
                MonitoringClass _monitoringclass = mg.GetMonitoringClass(SystemMonitoringClass.Computer);
                _monitoringobject = mg.GetPartialMonitoringObjects(_monitoringclass);

                XmlDocument configFile = new XmlDocument();
                configFile.Load(configfilepath);
                XmlNodeList vaConfigAttributeFields = configFile.SelectNodes("/configuration/va-servertype[@type='SCOM']/va-field[@fieldname='Computers']/va-filterattribute");

                //------Read Fields from Configuration File-------
                foreach (XmlNode vaAttributes in vaConfigAttributeFields)
                {
                    vaTable.Columns.Add(vaAttributes.Attributes.GetNamedItem("filtername").Value.ToString());
                }

                //-------Reading the Monitoring Object----------
                foreach (PartialMonitoringObject objmonitoringobject in _monitoringobject)
                {
                    vaTable.Rows.Add(objmonitoringobject.Name, objmonitoringobject.HealthState, objmonitoringobject.InMaintenanceMode, objmonitoringobject.IsManaged, objmonitoringobject.ManagementGroup.Name);
                }
                objDataTable.Merge(vaTable);
            }

            //------Custom Exception Handling---------
            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "getComputers");
                throw ex;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "getComputers");
            }

            if (objDataTable.Rows.Count == 0)
            {
                objDataTable.Rows.Add("No data found");
            }

            return objDataTable;
        }

        /// <summary>
        /// Lists each discovery of each computer, one row per discovery, under nine fixed columns
        /// that do not depend on the configuration file. An empty result stays empty, with no
        /// placeholder row.
        /// </summary>
        public DataTable getDiscoveredInventory()
        {
            DataTable objDataTable = new DataTable("SCOM-Discovery");
            try
            {
               
                ReadOnlyCollection<Microsoft.EnterpriseManagement.Monitoring.PartialMonitoringObject> _monitoringobject;

                MonitoringClass _monitoringclass = mg.GetMonitoringClass(SystemMonitoringClass.Computer);
                _monitoringobject = mg.GetPartialMonitoringObjects(_monitoringclass);

                objDataTable.Columns.Add("Server");
                objDataTable.Columns.Add("Server Type");
                objDataTable.Columns.Add("Field");
                objDataTable.Columns.Add("State");
                objDataTable.Columns.Add("MaintenanceMode");
                objDataTable.Columns.Add("Name");
                objDataTable.Columns.Add("Path");
                objDataTable.Columns.Add("DisplayName");
                objDataTable.Columns.Add("Last refresh");
                 foreach (PartialMonitoringObject objmonitoringobject in _monitoringobject)
                 {
                     ReadOnlyCollection<MonitoringDiscovery> DiscoverylistObj;

                     DiscoverylistObj = objmonitoringobject.GetMonitoringDiscoveries();
                     foreach (MonitoringDiscovery DiscoverylistObjItem in DiscoverylistObj)
                     {                        
                         // Values fill columns in order: group name, a fixed server type, the
                         // field name, discovery status, blank maintenance mode, name, blank path
                         // and display name. Only eight values are given, so Last refresh stays
                         // empty.
                         objDataTable.Rows.Add(objmonitoringobject.ManagementGroup.Name, "Operations Manager", "DiscoveredInventory", DiscoverylistObjItem.Status, "", DiscoverylistObjItem.Name, "", DiscoverylistObjItem.DisplayName);
                     }
                 }
            }

            //------Custom Exception Handling---------
            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "getDiscoveredInventory");
                throw ex;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "getDiscoveredInventory");
            }

            return objDataTable;
        }

        /// <summary>
        /// This Function returns SCOM Formating Schema
        /// </summary>
        /// <returns>It returns configuration File as SCOM Formatting Schema</returns>
        public override string GetSchema()
        {
            // The load runs outside any try block, so a load failure reaches the caller unwrapped
            // rather than as a vaCustomException.
            XmlDocument getXML = new XmlDocument();
            getXML.Load(configfilepath);

            return getXML.OuterXml;
        }
        #endregion
    }
}
