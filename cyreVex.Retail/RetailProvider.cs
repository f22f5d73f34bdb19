using System;
using System.Text;
using System.IO;
using cyreVex.Providers;
using System.Collections;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using cyreVex.ExceptionHandler;
using System.Collections.Specialized;
using System.Configuration;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace cyreVex.Retail
{
    /// <summary>
    /// Represents the Retail Provider which retrieves the Retail data
    /// for the transactions.
    /// </summary>
    public class RetailProvider : ServerProvider
    {
         #region Private Constants

        /// <summary>
        /// Represents the Class Name 'RetailProvider'.
        /// </summary>
        private const string mClassName = "RetailProvider";

        #endregion

        #region Private Varibables

        /// <summary>
        ///  Represents the Dataset that contains the data to be validated for the transaction.
        /// </summary>
        private DataSet _dsCurrentDataset;

        /// <summary>
        /// Represents the SqlConnection object that will connect to the Retail Server.
        /// </summary>
        SqlConnection con;

        bool _vaIsSupported=false;//Represents a bool variable that checks whether the fieldname and its attributes are supported by the file.

        #endregion

        #region Public Methods

        /// <summary>
        /// Represents the path of the config file that contains the supported fields and their attributes.
        /// </summary>
        string configfilepath = AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.AppSettings["RetailConfig"];

        /// <summary>
        /// Overrides the Initialize(string name, NameValueCollection config).
        /// Initializes the provider.
        /// </summary>
        /// <param name="name">A friendly name for the provider.</param>
        /// <param name="config">One or more name-value pairs representing additional configuration 
        /// attributes that are specific to the provider type.</param>
        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Determines whether the fields and its attribute type is supported or not.
        /// </summary>
        /// <param name="FilterXML">Represents the Filters that contains the fields(name of the tables).</param>
        private bool IsRetailSupported(XmlDocument FilterXML)
        {
            try
            {
                ArrayList _aryFieldNames = new ArrayList();

                XmlNodeList nodeList;
                XmlNodeList fieldNodes = FilterXML.SelectNodes("/cyreVex/va-servertype[@type = 'RETAIL']/va-filter/va-field");
                if (fieldNodes.Count == 0)
                {
                    throw new vaCustomException("No fields are Selected.");
                }
                else
                {
                    foreach (XmlNode node in fieldNodes)
                    {
                        XmlDocument configFile = new XmlDocument();
                        configFile.Load(configfilepath);

                        nodeList = configFile.SelectNodes("/configuration/va-servertype[@type='RETAIL']/va-field");

                        foreach (XmlNode item in nodeList)
                        {
                            if (node.Attributes.GetNamedItem("fieldname").Value == item.Attributes.GetNamedItem("fieldname").Value)
                            {
                                _aryFieldNames.Add(node.Attributes.GetNamedItem("fieldname").Value.ToString());
                                if (!node.HasChildNodes)
                                {
                                    break;
                                }
                                else
                                {
                                    vaAttributesCheck(node.Attributes.GetNamedItem("fieldname").Value.ToString(), FilterXML);                                    
                                }
                                break;
                            }                         
                        }                        
                    }
                }
                if (fieldNodes.Count == _aryFieldNames.Count)
                {
                    _vaIsSupported = true;
                }
                else
                {
                    _vaIsSupported = false;
                    throw new vaCustomException("Not Supported by current version of Retail.");
                }
            }
            catch (vaCustomException vaExc)
            {
                vaExc.AddTrace(mClassName, "IsRetailSupported");
                throw vaExc;
            }
            catch (FileNotFoundException excpt)
            {
                throw new vaCustomException(excpt, mClassName, "IsRetailSupported");
            }
            catch (Exception exc)
            {
                throw new vaCustomException(exc, mClassName, "IsRetailSupported");
            }

            return _vaIsSupported;
        }      
        
        /// <summary>
        /// This method is for the sampled data from retail database that is used for 
        /// samplefile transactions.
        /// </summary>
        /// <param name="fieldName">Represents the fieldName of the table names.</param>
        /// <param name="filterFields">Represents the attributes of the fields.</param>
        /// <returns>Returns the datatable.</returns>
        private DataTable SampleData(string fieldName, ArrayList filterFields)
        {
            DataTable dt = new DataTable(fieldName);
           
            try
            {
                for (int cl = 0; cl < filterFields.Count; cl++)
                {
                    dt.Columns.Add(filterFields[cl].ToString());
                }
                DataRow dr = dt.NewRow();
                for (int i = 0; i < filterFields.Count; i++)
                {
                    dr[i] = "Field1 " + i;
                }
                DataRow dr1 = dt.NewRow();
                for (int i = 0; i < filterFields.Count; i++)
                {
                    dr1[i] = "Field2 " + i;
                }
                dt.Rows.Add(dr);
                dt.Rows.Add(dr1);
                return dt;
            }
            catch (vaCustomException vaExc)
            {
                vaExc.AddTrace(mClassName, "SampleData");                
                throw vaExc;
            }
            catch (FileNotFoundException excpt)
            {
                throw new vaCustomException(excpt, mClassName, "SampleData");
            }
            catch (Exception exc)
            {
                throw new vaCustomException(exc, mClassName, "SampleData");
            }
        }

        /// <summary>
        /// This method is for the  retrieved data from retail database that is used 
        /// for live transactions.
        /// </summary>
        /// <param name="fieldName">Represents the fieldName of the table names.</param>
        /// <param name="filterFields">Represents the attributes of the fields.</param>
        /// <returns>Returns the datatable.</returns>
        private DataTable RetrieveData(string fieldName, ArrayList filterFields)
        {
            SqlDataAdapter da;//SQL data Adapter to fetch the Data
            DataTable dsrt = new DataTable(fieldName);
            StringBuilder query = new StringBuilder("select ");
            try
            {
                for (int cl = 0; cl < filterFields.Count; cl++)
                {
                    if (cl != 0)
                        query.Append(",");
                    query.Append(filterFields[cl].ToString());
                }
                query.Append(" from " + fieldName);
                da = new SqlDataAdapter(query.ToString(), con);
                da.Fill(dsrt);
                return dsrt;
            }
            catch (vaCustomException vaExc)
            {
                vaExc.AddTrace(mClassName, "RetrieveData");                
                throw vaExc;
            }
            catch (FileNotFoundException excpt)
            {
                throw new vaCustomException(excpt, mClassName, "RetrieveData");
            }
            catch (Exception exc)
            {
                throw new vaCustomException(exc, mClassName, "RetrieveData");
            }
        }

        private bool vaAttributesCheck(string vaFieldName, XmlDocument FilterXML)
        {
            try
            {
                ArrayList configAttributes;
                ArrayList _aryattNames = new ArrayList();
                XmlDocument configFile = new XmlDocument();
                ArrayList filterAttributes = SelectFilterAttributes(FilterXML, "/cyreVex/va-servertype[@type = 'RETAIL']/va-filter/va-field", vaFieldName);               
                foreach (XmlNode item in filterAttributes)
                {
                    configFile.Load(configfilepath);
                    configAttributes = SelectFilterAttributes(configFile, "/configuration/va-servertype[@type='RETAIL']/va-field", vaFieldName);
                    foreach (XmlNode itemAtt in configAttributes)
                    {
                        if (item.Attributes.GetNamedItem("filtername").Value.ToString() == itemAtt.Attributes.GetNamedItem("filtername").Value.ToString())
                        {
                            _aryattNames.Add(item.Attributes.GetNamedItem("filtername").Value.ToString());
                            break;
                        }
                    }
                }
                if (filterAttributes.Count == _aryattNames.Count)
                {
                    _vaIsSupported = true;
                }
                else
                {
                    _vaIsSupported = false;
                    throw new vaCustomException("Not Supported by current version of Retail.");
                }

            }
            catch (vaCustomException vaExc)
            {
                vaExc.AddTrace(mClassName, "vaAttributesCheck");
                throw vaExc;
            }

            catch (FileNotFoundException excpt)
            {
                throw new vaCustomException(excpt, mClassName, "vaAttributesCheck");
            }
            catch (Exception exc)
            {
                throw new vaCustomException(exc, mClassName, "vaAttributesCheck");
            }

            return _vaIsSupported;
        }

        private static ArrayList SelectFilterAttributes(XmlDocument doc, string fieldPath, string fieldName)
        {
            ArrayList result = new ArrayList();
            foreach (XmlNode field in doc.SelectNodes(fieldPath))
            {
                XmlNode name = field.Attributes.GetNamedItem("fieldname");
                if (name != null && name.Value == fieldName)
                {
                    foreach (XmlNode att in field.SelectNodes("va-filterattribute"))
                    {
                        result.Add(att);
                    }
                }
            }
            return result;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Overrides the ServerProvider.GetData(XmlDocument FilterXML) method.
        /// </summary>
        /// <param name="FilterXML">Represents the document containing all the filters.</param>
        /// <returns>Returns the created dataset.</returns>
        public override DataSet GetData(XmlDocument FilterXML)
        {
            if (IsRetailSupported(FilterXML))
            {
                _dsCurrentDataset = new DataSet("RetailDataSet");
                _dsCurrentDataset.Merge(CreateData(FilterXML));
            }
            else
            {
                throw new vaCustomException("Not Supported by current version of Retail.");
            }
            return _dsCurrentDataset;
        }

        /// <summary>
        /// Overrides the ServerProvider.GetSchema() method.
        /// </summary>
        /// <returns>Returns the Retail configuration file, whose fields are the supported tables.</returns>
        public override string GetSchema()
        {
            XmlDocument getXML = new XmlDocument();
            getXML.Load(configfilepath);

            return getXML.OuterXml;
        }

        /// <summary>
        /// Takes data from the Retail server.
        /// </summary>
        /// <param name="FilterXML">Xmldocument supplied containing appropriate filters to be applied.</param>
        /// <returns>Returns the created dataset</returns>        
        private DataSet CreateData(XmlDocument FilterXML)
        {
            //Creation of a new dataset.
            DataSet dsrt = new DataSet();

            ArrayList columnNames = new ArrayList();

            //Selects the 'va-servers' elements.
            XmlNodeList serverNodes = FilterXML.SelectNodes("/cyreVex/va-servertype[@type = 'RETAIL']/va-servers");//NodeList that contains the "va-servers" elements.
            try
            {
                foreach (XmlNode serverNode in serverNodes)
                {
                    vaConnectServer(serverNode.Attributes.GetNamedItem("id").Value);//Method to connect to the Retail server.
                    XmlNodeList tableNodes = FilterXML.SelectNodes("/cyreVex/va-servertype[@type = 'RETAIL']/va-filter/va-field");
                    foreach (XmlNode tableNode in tableNodes)
                    {
                        foreach (XmlNode FieldNode in tableNode.SelectNodes("va-filterattribute"))
                        {
                            columnNames.Add(FieldNode.Attributes.GetNamedItem("filtername").Value);
                        }
                        dsrt.Merge(RetrieveData(tableNode.Attributes.GetNamedItem("fieldname").Value, columnNames));//Method to get the Retrieved data from the Retail database; each server's rows are merged into the table of that name.
                        columnNames.Clear();
                    }
                }
                return dsrt;
            }
            catch (vaCustomException vaExc)
            {
                vaExc.AddTrace(mClassName, "createData");
                throw vaExc;
            }
            catch (FileNotFoundException excpt)
            {
                throw new vaCustomException(excpt, mClassName, "createData", "Configuration File is Missing.");
            }
            catch (Exception exc)
            {
                throw new vaCustomException(exc, mClassName, "createData");
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Connects to the Retail server.
        /// </summary>
        /// <param name="serverName">Parameter that contains the server name to whom the connecttion is to establish.</param>
        /// <exception cref="vaCustomException">Throws custom exceptions.</exception>
        private void vaConnectServer(string serverName)
        {
            try
            {                
                string Connection = ConfigurationManager.ConnectionStrings["RETAIL"].ConnectionString;
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(Connection);
                builder.DataSource = serverName;
                con = new SqlConnection(builder.ConnectionString);                
            }
            catch (vaCustomException vaExc)
            {
                vaExc.AddTrace(mClassName, "vaConnectServer");
                throw vaExc;
            }
            catch (ConfigurationErrorsException cExc)
            {
                throw new vaCustomException(cExc, mClassName, "vaConnectServer", "User doesnot have access Permission");
            }
            catch (Exception exc)
            {
                throw new vaCustomException(exc, mClassName, "vaConnectServer", "Connection cannot be established with Retail Server.");
            }
        }

        #endregion
    }
}
