/*
 * Static helpers for an add-in. They find the install folder from the registry, load resource
 * strings and parse slash-separated key=value context strings. They fetch server data sets through
 * ServerFactory from an XML filter, build a default filter that lists sample fields for each
 * server type, save DataTables as ADODB recordset XML, and quote or unquote strings for shape
 * formulas. GetServerDefaultXMLFilter wraps GetDefaultServerList, GetServerDetails wraps GetData,
 * and ConvertAdoRecordsetToXML builds on ConvertDataTableToDataRecordset and translateType. A
 * vaCustomException gets a trace entry before it is rethrown; other exceptions are logged through
 * ErrorLog and rethrown in several methods, while the two formula helpers log and return a string
 * instead of throwing.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Resources;
using System.Reflection;
using System.Globalization;

using cyreVex.Framework;
using cyreVex.ExceptionHandler;

using ADODB;

namespace cyreVex.ServerDataAddIn
{
    public class Utilities
    {
        /// <summary>
        /// Resolves the compiled resources of the executing assembly by base name;
        /// GetResourceString reads every string through this single shared instance.
        /// </summary>
        private static ResourceManager resourceMgr = new ResourceManager("cyreVex.ServerDataAddIn.Properties.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Set when Utilities is first used, from the add-in's folder that AppPath finds.
        /// </summary>
        public static string AddinHelpFile = AppPath() + "HelpFile\\Visio Add-In for System Center-User Guide.pdf";
        /// <summary>
        /// The class name passed to vaCustomException and AddTrace, so traces record where an error
        /// passed through.
        /// </summary>
        private const string mClassName = "Utilities";
        public string ScomServerList { get; set; }

        /// <summary>
        /// The result always ends with a directory separator, so callers can append a relative path
        /// directly, as AddinHelpFile does.
        /// </summary>
        internal static string AppPath()
        {
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Visio\\Addins\\cyreVex.ServerDataAddIn");
            // Without the add-in's key, the add-in's own folder (the AppDomain's base) is used.
            string appPath = AppDomain.CurrentDomain.BaseDirectory;
            if (regKey != null)
            {
                appPath = regKey.GetValue("Manifest").ToString();
                regKey.Close();
            }
            // The Manifest value holds the add-in path, usually followed by '|'; only the text
            // before the first '|' is used, and its directory becomes the result.
            int separator = appPath.IndexOf('|');
            // Example: a Manifest of "dir\\x.vsto|flag" becomes "dir\\x.vsto", whose directory
            // "dir" then gets a trailing separator. A base directory of "app\\" loses its
            // separator here and gets it back below.
            appPath = System.IO.Path.GetDirectoryName(separator < 0 ? appPath : appPath.Remove(separator));
            if (!appPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                appPath = appPath + System.IO.Path.DirectorySeparatorChar;
            }
            return appPath;
        }

        /// <summary>
        /// Example: " /a=1/b=2/ " yields {a:"1", b:"2"}. A segment with no '=' or more than one
        /// (such as "a=1=2") is skipped, and key and value are not trimmed around '='. A null or
        /// empty context returns an empty table. A repeated key makes Hashtable.Add throw, which is
        /// logged and rethrown.
        /// </summary>
        public static Hashtable ParseMarkerEventContext(string context)
        {
            Hashtable ht = new Hashtable();

            try
            {
                if (context == null)
                    context = "";

                string[] contexts = context.Trim().Split('/');
                int contextsLength = contexts.Length;
                for (int i = 0; i < contextsLength; i++)
                {
                    string nextContext = contexts[i].Trim();
                    if (nextContext.Length > 0)
                    {
                        const Char EQ = '=';
                        string[] param2Value = nextContext.Split(EQ);
                        if (param2Value.Length == 2)
                            ht.Add(param2Value[0], param2Value[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.AddLogEntry(ex, vaLogLocationEnum.File, true);
                throw;
            }
            return ht;
        }

        /// <summary>
        /// ResourceManager.GetString returns null for a key that is not found rather than throwing.
        /// Other failures, such as missing resources, are wrapped in a vaCustomException naming
        /// this class and method.
        /// </summary>
        public static string GetResourceString(string resKey)
        {
            try
            {
                return resourceMgr.GetString(resKey);
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "GetResourceString");
            }
        }

        /// <summary>
        /// Each non-empty table gets a header row inserted at position 0, with "System Center" in
        /// its first column and the refresh time. Empty tables are left without a header. Every
        /// table that has rows must have a "Last refresh" column, or the assignment throws and the
        /// error is logged and rethrown.
        /// </summary>
        public static DataSet GetServerDetails(XmlDocument filterXML)
        {
            DataSet dsMonitorDetails = null;
            try
            {
                // The document is serialized here and parsed again inside GetData.
                dsMonitorDetails = Utilities.GetData(filterXML.OuterXml);
                for (int tableCount = dsMonitorDetails.Tables.Count, i = 0; i < tableCount; i++)
                {
                    if (dsMonitorDetails.Tables[i].Rows.Count > 0)
                    {
                        System.Data.DataRow dr = dsMonitorDetails.Tables[i].NewRow();
                        dr[0] = "System Center";
                        // The invariant culture keeps the timestamp format the same whatever the
                        // user's regional settings are.
                        dr["Last refresh"] = DateTime.Now.ToLocalTime().ToString(CultureInfo.InvariantCulture);
                        dsMonitorDetails.Tables[i].Rows.InsertAt(dr, 0);
                    }
                }
            }
            catch (vaCustomException vaEx)
            {
                vaEx.AddTrace(mClassName, "GetServerDetails");
                throw vaEx;
            }
            catch (Exception ex)
            {
                ErrorLog.AddLogEntry(ex, vaLogLocationEnum.FileAndEventLog, true);
                throw;
            }
            return dsMonitorDetails;
        }

        /// <summary>
        /// XML that is not well formed makes LoadXml throw an XmlException, which is rethrown
        /// unchanged.
        /// </summary>
        public static DataSet GetData(string filterXML)
        {
            try
            {
                XmlDocument xmlFilter = new XmlDocument();
                xmlFilter.LoadXml(filterXML);
                ServerFactory serverData = new ServerFactory(xmlFilter);
                return serverData.CreateData();
            }
            catch (vaCustomException vaEx)
            {
                vaEx.AddTrace(mClassName, "GetData");
                throw vaEx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns an empty string when the configuration has no default filter. Otherwise each
        /// /cyreVex/va-servertype node gains a new va-filter child holding the va-field nodes of
        /// the sample data that the factory returns for that node's "type" attribute. A server type
        /// node without that attribute causes a NullReferenceException.
        /// </summary>
        public static string GetDefaultServerList()
        {
            try
            {
                XmlDocument filterXML = new XmlDocument();
                // This one document is reused for every server type; each LoadXml call replaces
                // its previous content.
                XmlDocument sampleXML = new XmlDocument();
                ConfigReader configReader = new ConfigReader();
                string defaultFilter = configReader.GetDefaultServerFilterXML();

                if (string.IsNullOrEmpty(defaultFilter))
                {
                    return string.Empty;
                }

                filterXML.LoadXml(defaultFilter);
                //now excecute a query for each serverType to fetch the available fields with sampledata for the given servertype
                XmlNodeList serverTypeNodeList = filterXML.SelectNodes(@"/cyreVex/va-servertype");
                ServerFactory serverFactory = new ServerFactory();
                foreach (XmlNode serverTypeNode in serverTypeNodeList)
                {
                    //add va-filter structure under va-servertype to update with the fields data
                    XmlNode vaFields = filterXML.CreateNode(XmlNodeType.Element, "va-filter", "");
                    serverTypeNode.AppendChild(vaFields);

                    //now execute a query and the extract the fields data
                    sampleXML.LoadXml(serverFactory.GetFieldsData(serverTypeNode.Attributes.GetNamedItem("type").Value));
                    XmlNodeList vaFieldsNodeList = sampleXML.SelectNodes(@"/configuration/va-servertype/va-field");
                    //now append all the fields to the ServertypeNode
                    foreach (XmlNode vaField in vaFieldsNodeList)
                    {
                        // Nodes from sampleXML belong to another document and must be imported
                        // (deep copy, with children) before they can be appended here.
                        XmlNode node = filterXML.ImportNode(vaField, true);
                        vaFields.AppendChild(node);
                    }
                }

                return filterXML.OuterXml;

            }
            catch (vaCustomException vaEx)
            {
                vaEx.AddTrace(mClassName, "GetData");
                throw vaEx;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null, not an empty document, when no default filter is configured, so callers
        /// must check before using the result.
        /// </summary>
        public static XmlDocument GetServerDefaultXMLFilter()
        {
            try
            {
                XmlDocument serverDefaultFilter = new XmlDocument();
                string serverFilterXML = Utilities.GetDefaultServerList();
                if (string.IsNullOrEmpty(serverFilterXML))
                {
                    return null;
                }
                serverDefaultFilter.LoadXml(serverFilterXML);
                return serverDefaultFilter;
            }
            catch (vaCustomException vaEx)
            {
                vaEx.AddTrace(mClassName, "GetServerDefaultXMLFilter");
                throw vaEx;
            }
            catch (Exception ex)
            {
                ErrorLog.AddLogEntry(ex, vaLogLocationEnum.FileAndEventLog, true);
                throw;
            }
        }

        /// <summary>
        /// Converts a data table to an ADODB recordset and returns it persisted as XML
        /// </summary>
        /// <param name="dataTable">System Data Table</param>
        /// <returns>Recordset XML</returns>
        public static string ConvertAdoRecordsetToXML(DataTable dataTable)
        {
            // The recordset is saved into the stream in ADODB's XML persistence format, and the
            // stream's whole content is read back as text.
            string resultString = "";
            try
            {
                ADODB.Recordset rd = new ADODB.Recordset();
                ADODB.Stream sta = new ADODB.Stream();
                rd = ConvertDataTableToDataRecordset(dataTable);
                rd.Save(sta, ADODB.PersistFormatEnum.adPersistXML);
                resultString = sta.ReadText(sta.Size);
                sta.Close();
                rd.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.AddLogEntry(ex, vaLogLocationEnum.File, true);
                throw;
            }
            return resultString;
        }

        /// <summary>
        /// Converts a .NET System.Data.DataTable to an ADODB.Recordset
        /// 
        /// Copied from http://support.microsoft.com/kb/311292
        /// </summary>
        /// <param name="sourceDataTable">The .NET System.Data.DataTable to convert</param>
        /// <returns>An ADODB.Recordset which will contain the data from the DataTable provided</returns>
        public static ADODB.Recordset ConvertDataTableToDataRecordset(System.Data.DataTable sourceDataTable)
        {
            ADODB.Recordset rdRecordset = new ADODB.Recordset();
            try
            {
                foreach (DataColumn dc in sourceDataTable.Columns)
                {
                    FieldAttributeEnum adType;
                    // A column that allows DBNull becomes a nullable field, so DBNull values from
                    // rows can be stored in it.
                    if (dc.AllowDBNull)
                    {
                        adType = ADODB.FieldAttributeEnum.adFldIsNullable;
                    }
                    else
                    {
                        adType = ADODB.FieldAttributeEnum.adFldUnspecified;
                    }
                    rdRecordset.Fields.Append(dc.ColumnName, translateType(dc.DataType), dc.MaxLength, adType, null);
                }
                // Opened with no source and no connection, which gives a disconnected in-memory
                // recordset that rows can be added to.
                rdRecordset.Open(System.Reflection.Missing.Value, System.Reflection.Missing.Value, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockOptimistic, 0);
                foreach (DataRow dr in sourceDataTable.Rows)
                {
                    rdRecordset.AddNew(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                    for (int i = 0; i < sourceDataTable.Columns.Count; i++)
                    {
                        // Each value is copied by position into the row that AddNew just created.
                        rdRecordset.Fields[i].Value = dr[i];
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.AddLogEntry(ex, vaLogLocationEnum.File, true);
                throw;
            }
            return rdRecordset;
        }

        /// <summary>
        /// Matches on the full CLR type name. Any type not listed, for example Guid or TimeSpan,
        /// falls to adVarChar like String does. Decimal maps to adCurrency.
        /// </summary>
        private static ADODB.DataTypeEnum translateType(System.Type sourceColumnType)
        {
            try
            {
                switch (sourceColumnType.UnderlyingSystemType.ToString())
                {
                    case "System.Boolean":
                        return ADODB.DataTypeEnum.adBoolean;
                    case "System.Byte":
                        return ADODB.DataTypeEnum.adUnsignedTinyInt;
                    case "System.Char":
                        return ADODB.DataTypeEnum.adChar;
                    case "System.DateTime":
                        return ADODB.DataTypeEnum.adDate;
                    case "System.Decimal":
                        return ADODB.DataTypeEnum.adCurrency;
                    case "System.Double":
                        return ADODB.DataTypeEnum.adDouble;
                    case "System.Int16":
                        return ADODB.DataTypeEnum.adSmallInt;
                    case "System.Int32":
                        return ADODB.DataTypeEnum.adInteger;
                    case "System.Int64":
                        return ADODB.DataTypeEnum.adBigInt;
                    case "System.SByte":
                        return ADODB.DataTypeEnum.adTinyInt;
                    case "System.Single":
                        return ADODB.DataTypeEnum.adSingle;
                    case "System.UInt16":
                        return ADODB.DataTypeEnum.adUnsignedSmallInt;
                    case "System.UInt32":
                        return ADODB.DataTypeEnum.adUnsignedInt;
                    case "System.UInt64":
                        return ADODB.DataTypeEnum.adUnsignedBigInt;
                    case "System.String":
                        return ADODB.DataTypeEnum.adVarChar;
                    default:
                        return ADODB.DataTypeEnum.adVarChar;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.AddLogEntry(ex, vaLogLocationEnum.File, true);
                throw;
            }
        }

        // return string for dispalying in textbox
        public static string FormulaStringToString(string formula)
        {
            string resultString = "";
            try
            {
                resultString = formula;
                if (resultString.StartsWith("\"") && resultString.EndsWith("\""))
                {
                    resultString = resultString.Substring(1, resultString.Length - 2);
                    resultString = resultString.Replace("\"\"", "\"");
                }
            }
            catch (Exception ex)
            {
                resultString = "";
                ErrorLog.AddLogEntry(ex, vaLogLocationEnum.File, true);
            }
            return resultString;
        }

        // return string for adding in formula to Visio shape
        public static string StringToFormulaForString(string inputValue)
        {
            string resultString = "";
            string strQuote = "\"";
            string strDoubleQuote = "\"\"";
            try
            {
                resultString = inputValue == null ? string.Empty : inputValue;
                resultString = resultString.Replace(strQuote, strDoubleQuote);
                resultString = strQuote + resultString + strQuote;
            }
            catch (Exception ex)
            {
                ErrorLog.AddLogEntry(ex, vaLogLocationEnum.File, true);
            }
            return resultString;
        }
    }
}
