using System;
using System.Xml;
using System.Data;
using System.Windows.Forms;
using cyreVex.ExceptionHandler;

namespace cyreVex.ServerDataAddIn
{
    /// <summary>
    /// XMLHelper is a class to create an xml based on  a dataset
    /// </summary>
    public class XMLHelper
    {
        private const string mClassName = "XMLHelper";
        bool IsValidFilterXML;

        /// <summary>
        /// This method is used to create the Xml form the dataset. The dataset is sent by the client.
        /// The dataset consists of multiple datatable. It iterates through each datatable to populate
        /// the corresponding node
        /// </summary>
        public XmlDocument CreateXmlDocument(DataSet dtFilterData, bool IsFinal)
        {
            string ServerType;

            // The root must exist before any Insert, because VerifyParameters rejects a document
            // whose last child is still the declaration, and every path below is resolved under
            // this root.
            XmlDocument xFilterConfigDoc = CreateXmlDocument("cyreVex");

            DataTable dtServerTypes = dtFilterData.Tables["va-servertype"];
            DataTable dtServerData = dtFilterData.Tables["va-servers"];
            DataTable dtFields = dtFilterData.Tables["va-field"];
            DataTable dtFilterAttributes = dtFilterData.Tables["va-filterattribute"];
            // When IsFinal is false this stays true, so every server type is written and carries
            // its IsSelected value as an attribute.
            bool isSelected=true;

            for (int iter =0; iter<dtServerTypes.Rows.Count ;iter ++)
            {
                if (IsFinal)
                {
                    // Only selected types are kept. The cast needs a boolean in every row; a
                    // DBNull throws InvalidCastException.
                    isSelected=(bool) dtServerTypes.Rows[iter]["IsSelected"];
                }

                if (isSelected)
                {
                    ServerType = dtServerTypes.Rows[iter][0].ToString();
                    // A single-segment path always appends a new va-servertype under the root, one
                    // per written row.
                    Insert(xFilterConfigDoc, "/va-servertype", "type", ServerType);

                    if (!IsFinal)
                    {
                        XmlNode nd = xFilterConfigDoc.SelectSingleNode("/cyreVex/va-servertype[@type='" + ServerType + "']");
                        CreateAttribute(nd, "IsSelected", dtServerTypes.Rows[iter]["IsSelected"].ToString());
                    }

                    // Each row of the filtered table becomes its own va-servers element with one
                    // attribute per remaining column; a type with no matching rows gets none.
                    Insert(xFilterConfigDoc, "/va-servertype[@type='" + ServerType + "']/va-servers", FilterServerTypeData(dtServerData, ServerType, IsFinal));
                    // One va-filter per type; the paths below find it through their parent path.
                    Insert(xFilterConfigDoc, "/va-servertype[@type='" + ServerType + "']/va-filter");
                    DataTable dtFieldData=FilterServerTypeData(dtFields, ServerType, IsFinal);
                    Insert(xFilterConfigDoc, "/va-servertype[@type='" + ServerType + "']/va-filter/va-field", dtFieldData);

                    DataTable dtServerTypeFilterData = FilterServerTypeData(dtFilterAttributes, ServerType, IsFinal);

                    // Each field scans every filter attribute of this type, so the cost is fields
                    // × attributes. Rows whose "field" value matches no field name are not
                    // written.
                    for (int fieldData = 0; fieldData < dtFieldData.Rows.Count; fieldData++)
                    {
                        string FieldName = dtFieldData.Rows[fieldData][0].ToString();
                        for (int filterAttribData = 0; filterAttribData < dtServerTypeFilterData.Rows.Count; filterAttribData++)
                        {

                            if (dtServerTypeFilterData.Rows[filterAttribData]["field"].ToString() == FieldName)
                            {
                                // The va-field written for this field must carry a fieldname
                                // attribute equal to its first column value, or the parent path is
                                // not found.
                                Insert(xFilterConfigDoc, "/va-servertype[@type='" + ServerType + "']/va-filter/va-field[@fieldname='" + FieldName + "']/va-filterattribute", "filtername",
                                dtServerTypeFilterData.Rows[filterAttribData]["filtername"].ToString());
                            }
                        }
                    }
                }
            }
            return xFilterConfigDoc;
        }

        private DataTable FilterServerTypeData(DataTable dtData, string serverType, bool IsFinal)
        {
            string TableName = dtData.TableName;
            DataTable newdt;

            // A table that no saved entry filled has no columns, so no type has rows in it.
            if (!dtData.Columns.Contains("ServerType"))
                return new DataTable(TableName);

            DataTable orgdt = dtData.Copy();

            DataRow[] dr;
            // Apostrophes are doubled for the DataTable expression syntax, so a type a'b becomes
            // 'a''b' in the filter. A null type gives the filter ServerType =''.
            string escapedServerType = serverType == null ? null : serverType.Replace("'", "''");

            if (IsFinal)
            {
                // dtData must have both ServerType and IsSelected columns, or Select throws.
                dr = orgdt.Select("ServerType ='" + escapedServerType + "' and IsSelected=true");
                newdt = new DataTable(TableName);
                for (int temp = 0; temp < orgdt.Columns.Count; temp++)
                {
                    // The two bookkeeping columns are dropped so they are not written as
                    // attributes in the final document; kept columns become string columns.
                    if (orgdt.Columns[temp].ColumnName != "IsSelected" & orgdt.Columns[temp].ColumnName != "ServerType")
                    {
                        newdt.Columns.Add(orgdt.Columns[temp].ColumnName);
                    }
                }
            }
            else
            {
                dr = orgdt.Select("ServerType ='" + escapedServerType + "'");
                newdt = new DataTable(TableName);

                for (int temp = 0; temp < orgdt.Columns.Count; temp++)
                {
                    // Without IsFinal every column is kept, IsSelected and ServerType included,
                    // all as strings.
                    newdt.Columns.Add(orgdt.Columns[temp].ColumnName);
                }
            }

            //Populating the records
            for (int iter1 = 0; iter1 < dr.Length; iter1++)
            {
                DataRow row = newdt.NewRow();
                for (int iter2 = 0; iter2 < newdt.Columns.Count; iter2++)
                {
                    row[newdt.Columns[iter2].ColumnName] = dr[iter1][newdt.Columns[iter2].ColumnName];
                }
                newdt.Rows.Add(row);
            }

            return newdt;
        }

        /// <summary>
        /// Reads a saved filter document back into tables, then rebuilds it with IsFinal set, so
        /// the result holds only entries whose IsSelected is true.
        /// </summary>
        public XmlDocument GetFilterFromPersistedXML(XmlDocument serverList)
        {
            try
            {
                XmlNodeList nodelist;
                //Used to decide whether to add columns to the datatable of not
                bool isAddColumn = true;

                nodelist = serverList.SelectNodes("/cyreVex/va-servertype");

                // The four tables are reused across server types and collect rows for all of them;
                // isAddColumn is true only on the first pass, so columns are added once.
                DataTable dtServerType = new DataTable("va-servertype");
                DataTable dtServerData = new DataTable("va-servers");
                DataTable dtField = new DataTable("va-field");
                DataTable dtFilterAttribute = new DataTable("va-filterattribute");

                dtServerType = GetDataTable(nodelist, dtServerType, isAddColumn);
                for (int iter = 0; iter < dtServerType.Rows.Count; iter++)
                {
                    string serverType = dtServerType.Rows[iter][0].ToString();
                    nodelist = serverList.SelectNodes("/cyreVex/va-servertype[@type='" + serverType + "']/va-servers");
                    dtServerData = GetDataTable(nodelist, dtServerData, isAddColumn);

                    nodelist = serverList.SelectNodes("/cyreVex/va-servertype[@type='" + serverType + "']/va-filter/va-field");
                    dtField = GetDataTable(nodelist, dtField, isAddColumn);

                    for (int field = 0; field < dtField.Rows.Count; field++)
                    {
                        string fieldname = dtField.Rows[field][0].ToString();
                        // dtField holds the fields of every type read so far, so rows of other
                        // types are skipped. The three-argument GetDataTable fills ServerType only
                        // from a ServerType attribute in the XML.
                        if (serverType == dtField.Rows[field]["ServerType"].ToString())
                        {

                            nodelist = serverList.SelectNodes("/cyreVex/va-servertype[@type='" + serverType + "']/va-filter/va-field[@fieldname='" + fieldname + "']/va-filterattribute");
                            // New rows here start with IsSelected false and the current type.
                            dtFilterAttribute = GetDataTable(nodelist, dtFilterAttribute, serverType, isAddColumn);
                            dtFilterAttribute = UpdateFieldAttributes(dtFilterAttribute, fieldname, serverType, isAddColumn);
                        }
                        isAddColumn = false;
                    }
                    isAddColumn = false;
                }

                DataSet Filterdata = new DataSet("cyreVex");
                // The set gets copies and never shares tables with the working ones. Table names
                // must match those CreateXmlDocument looks up.
                Filterdata.Tables.Add(dtServerType.Copy());
                Filterdata.Tables.Add(dtServerData.Copy());
                Filterdata.Tables.Add(dtField.Copy());
                Filterdata.Tables.Add(dtFilterAttribute.Copy());
                return CreateXmlDocument(Filterdata, true);
            }
            catch (vaCustomException ex)
            {
                // A custom exception gains a trace entry and is rethrown; any other is wrapped, so
                // callers see only vaCustomException.
                ex.AddTrace(mClassName, "RePopulateFilterData");
                throw ex;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "RePopulateFilterData");
            }
        }

        /// <summary>
        /// This method creates a data table based on the xmlnodelist passed as the argument
        /// It adds the attributes as columns and their respective values as rows
        /// </summary>
        private DataTable GetDataTable(XmlNodeList nodelist, DataTable dtData, bool isAddNewColumn)
        {
            // Columns come from the attributes of the first node only, so every later node must
            // carry a subset of them or the row assignment throws. A null or empty list, or a
            // first node without attributes, leaves the table as it is, since callers store the
            // result in place of their table. Columns are added when asked or while the table has
            // none yet, as when the lists before this one were empty.
            try
            {
                XmlNode firstNode = null;
                if (nodelist == null)
                    return dtData;
                else
                {
                    firstNode = nodelist.Item(0);
                    if (firstNode == null)
                        return dtData;
                    else
                    {
                        //Checking whether there exists any attributes for the nodes present within the XmlNodeList
                        XmlAttributeCollection attrList = firstNode.Attributes;
                        if (attrList == null)
                            return dtData;
                        else if (attrList.Count == 0)
                            return dtData;
                        else
                        {
                            if (isAddNewColumn || !dtData.Columns.Contains("ServerType"))
                            {
                                //Adding the attributes present in the node as columns in the datatable
                                foreach (XmlAttribute xatr in attrList)
                                {
                                    // IsSelected is typed boolean, so text such as "True" or
                                    // "false" converts on assignment and the column works in
                                    // "IsSelected=true" filters.
                                    if (xatr.Name == "IsSelected")
                                        dtData.Columns.Add(xatr.Name, typeof(bool));
                                    else
                                        dtData.Columns.Add(xatr.Name, typeof(string));
                                }
                                //Adding few custom columns to the datatable
                                if (!dtData.Columns.Contains("IsSelected"))
                                {
                                    // These columns are added only when the XML lacks them, so a
                                    // node that already carries them does not cause a duplicate
                                    // column.
                                    dtData.Columns.Add("IsSelected", typeof(bool));
                                }
                                if (!dtData.Columns.Contains("ServerType"))
                                {
                                    dtData.Columns.Add("ServerType", typeof(string));
                                }
                            }

                            DataRow dr=null;

                            foreach (XmlNode nd in nodelist)
                            {
                                // Create the rows based on the values of each attribute
                                dr = dtData.NewRow();

                                foreach (XmlAttribute att in nd.Attributes)
                                {
                                    dr[att.Name] = att.Value;
                                }

                                dtData.Rows.Add(dr);
                            }
                            dtData.AcceptChanges();
                            return dtData;
                        }
                    }
                }
            }
            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "GetDataTable");
                throw ex;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "GetDataTable");
            }
        }


        /// <summary>
        /// Like the overload above, but every attribute column is a string and each row is stamped
        /// with IsSelected false and the given server type. IsSelected and ServerType are added
        /// without a check, so the nodes must not carry attributes with those names when
        /// isAddNewColumn is set.
        /// </summary>
        private DataTable GetDataTable(XmlNodeList nodelist, DataTable dtData, string serverType, bool isAddNewColumn)
        {
            try
            {
                XmlNode firstNode = null;
                if (nodelist == null)
                    return dtData;
                else
                {
                    firstNode = nodelist.Item(0);
                    if (firstNode == null)
                        return dtData;
                    else
                    {
                        //Checking whether there exists any attributes for the nodes present within the XmlNodeList
                        XmlAttributeCollection attrList = firstNode.Attributes;
                        if (attrList == null)
                            return dtData;
                        else if (attrList.Count == 0)
                            return dtData;
                        else
                        {
                            if (isAddNewColumn || !dtData.Columns.Contains("ServerType"))
                            {
                                //Adding the attributes present in the node as columns in the datatable
                                foreach (XmlAttribute xatr in attrList)
                                {
                                    dtData.Columns.Add(xatr.Name);
                                }
                                //Adding few custom columns to the datatable

                                dtData.Columns.Add("IsSelected", typeof(bool));
                                dtData.Columns.Add("ServerType", typeof(string));
                            }

                            DataRow dr = null;
                            foreach (XmlNode nd in nodelist)
                            {
                                // Create the rows based on the values of each attribute
                                dr = dtData.NewRow();

                                foreach (XmlAttribute att in nd.Attributes)
                                {
                                    dr[att.Name] = att.Value;
                                    // Set inside the attribute loop, so a node without attributes
                                    // leaves both values DBNull.
                                    dr["IsSelected"] = false;
                                    dr["ServerType"] = serverType;
                                }

                                dtData.Rows.Add(dr);
                            }
                            dtData.AcceptChanges();
                            return dtData;
                        }
                    }
                }
            }
            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "GetDataTable");
                throw ex;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "GetDataTable");
            }
        }

        /// <summary>
        /// This methid is called from the POPULATE FILTER request. The entry for the field name is not present
        /// in the back end server for each of the attributes present under a field. So, this method is internally
        /// called to add the field name as a column and also add the corresponding value under the column (this
        /// value is determined from the XmlNodeList. The fields collection is passed as an argument)
        /// </summary>
        private DataTable UpdateFieldAttributes(DataTable dtFieldAttributes, string fieldName, string serverType, bool IsAddColumn)
        {
            // "Field" is added on the first call, or on the first call after field lists that had no
            // attributes, and later calls rely on it. A DBNull Field
            // reads as empty through ToString, so rows added since the last call get fieldName
            // while earlier rows keep theirs. Every row is marked selected on each call.
            try
            {
                if (IsAddColumn || !dtFieldAttributes.Columns.Contains("Field"))
                    dtFieldAttributes.Columns.Add("Field", typeof(string));
                //Iterate each of the rows present in the datatable created for the Attributes
                for (int iter = 0; iter < dtFieldAttributes.Rows.Count; iter++)
                {
                    //if the Field whose value has to be populated is empty then fill in the value
                    if (dtFieldAttributes.Rows[iter]["Field"].ToString() == string.Empty)
                    {
                        dtFieldAttributes.Rows[iter]["Field"] = fieldName;
                    }
                    dtFieldAttributes.Rows[iter]["IsSelected"] = true;
                }
                //Return back the updated DT
                return dtFieldAttributes;
            }
            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "UpdateFieldAttributes");
                throw ex;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "UpdateFieldAttributes");
            }
        }

        /// <summary>
        /// Creates the XML Document
        /// </summary>
        public  static XmlDocument CreateXmlDocument()
        {
            //create the filter doc
            XmlDocument xFilterConfigDoc = new XmlDocument();

            //create an xml declartion and insert it inroot of xml doc
            XmlDeclaration declr = xFilterConfigDoc.CreateXmlDeclaration("1.0", "utf-8", "");
            // With no document element the reference node is null, so the declaration is appended
            // and is the only child. Such a document fails VerifyParameters until a root is added.
            xFilterConfigDoc.InsertBefore(declr, xFilterConfigDoc.DocumentElement);

            //return the xml doc
            return xFilterConfigDoc;
        }

        public static XmlDocument CreateXmlDocument(string rootName)
        {
            //create the filter doc
            XmlDocument xFilterConfigDoc = new XmlDocument();

            //create an xml declartion and insert it inroot of xml doc
            XmlDeclaration declr = xFilterConfigDoc.CreateXmlDeclaration("1.0", "utf-8", "");
            xFilterConfigDoc.InsertBefore(declr, xFilterConfigDoc.DocumentElement);

            //add the root node
            XmlNode root = xFilterConfigDoc.CreateElement(rootName);
            // The root follows the declaration, so it is the LastChild that Insert resolves paths
            // against.
            xFilterConfigDoc.AppendChild(root);

            //return the xml doc
            return xFilterConfigDoc;
        }

        /// <summary>
        /// Paths are read relative to the root element, taken as doc.LastChild, so the root name is
        /// left out of the path and the root must be the document's last child. Only the parent of
        /// the last segment is probed. If it exists, the last segment is appended as a new element
        /// even when one of the same name is already there: "/a/b" on a root holding a with one b
        /// gives a second b under that a.
        /// </summary>
        public static XmlNode Insert(XmlDocument doc, string xpath)
        {
            /*
             * 
             * Note: This method only requires an xpath which signifies the absolute
             * xpath of the node to be created. If neccessary, all it's parent nodes
             * will be created (if they don't exist). 
             * 
             */
            //verify the incoming paramaters
            VerifyParameters(doc, xpath);

            //remove the leading \
            string xp = xpath.Trim(new char[] { '/' });

            //get its parts
            string[] segments = xp.Split(new char[] { '/' });

            /* determine how many nodes in the path need to be created */
            //start at the end
            XmlNode node = doc.LastChild;

            //set how many nodes exist in the doc already
            int numExists = 0;

            //if the xpath isn't just the root
            if (segments.Length > 1)
            {
                //build a path to see how much of the path actually exists
                int cntr = xp.LastIndexOf('/');
                // For "x/y/z" this is "x/y", looked up under the root; a predicate such as
                // [@type='t'] in it selects the matching element.
                string newPath = xp.Substring(0, cntr);

                //grab those node if possible
                XmlNode n = doc.LastChild.SelectSingleNode(newPath);

                //set starting point if it was found
                if (n != null)
                {
                    // Everything up to the last segment exists, so InsertNode starts at the last
                    // index and creates exactly one element.
                    node = n;
                    numExists = segments.Length - 1;
                }
            }

            //create the element var
            return InsertNode(node, segments, numExists);
        }

        public static void Insert(XmlDocument doc, string xpath, string field, string val)
        {
            VerifyParameters(doc, xpath);

            if (field == null)
                throw new ArgumentNullException("field cannot be null.");

            if (val == null)
                throw new ArgumentNullException("val cannot be null.");

            XmlNode node = Insert(doc, xpath);

            CreateAttribute(node, field, val);
        }

        protected static void VerifyParameters(XmlDocument doc, string xpath)
        {
            if (doc == null)
                throw new Exception("doc cannot be null.");

            // Paths are resolved under LastChild, so it must be the root element, not the
            // declaration.
            if (doc.LastChild.GetType() == typeof(XmlDeclaration))
                throw new Exception("XmlDocument requires at least the a root node");

            if (xpath == null)
                throw new ArgumentNullException("path cannot be null.");
        }

        public static void Insert(XmlDocument doc, string xpath, DataRow rowValues)
        {
            VerifyParameters(doc, xpath);

            if (rowValues == null)
                throw new ArgumentNullException("rowValues cannot be null.");

            //insert the toplevel node if necessary
            XmlNode topNode = Insert(doc, xpath);

            //use the row passed in to dyanamically build the attribute values
            foreach (DataColumn dbCol in rowValues.Table.Columns)
            {
                // Every column becomes an attribute; DBNull gives an empty string. Column names
                // must be valid XML names.
                CreateAttribute(topNode, dbCol.ColumnName, rowValues[dbCol.ColumnName].ToString());
            }
        }

        public static void Insert(XmlDocument doc, string xpath, DataTable table)
        {
            VerifyParameters(doc, xpath);

            if (table == null)
                throw new ArgumentNullException("table cannot be null.");

            // One new element per row; an empty table creates no element.
            foreach (DataRow row in table.Rows)
            {
                Insert(doc, xpath, row);
            }
        }

        /// <summary>
        /// SetNamedItem replaces an attribute of the same name, so a repeated call overwrites the
        /// value.
        /// </summary>
        public static XmlAttribute CreateAttribute(XmlNode node, string attributeName, string value)
        {
            XmlDocument doc = node.OwnerDocument;

            XmlAttribute attr = doc.CreateAttribute(attributeName);
            attr.Value = value;

            node.Attributes.SetNamedItem(attr);

            return attr;
        }

        /// <summary>
        /// Walks one segment per call. For every segment except the last, the first child whose
        /// name equals the segment text is reused; the last segment is always created new. The text
        /// is compared as it stands, so a segment with a predicate never matches and is passed to
        /// CreateElement unchanged, which rejects it as an element name. Such segments must
        /// therefore lie in the parent path that Insert finds.
        /// </summary>
        protected static XmlNode InsertNode(XmlNode node, string[] segments, int idx)
        {
            //start node var at null
            XmlNode element = null;

            //check to see if were at the desired position
            if (idx == segments.Length)
                return node;

            //if its not, move on to the next node as specified in segments
            if ((idx + 1) < segments.Length)
            {
                // Only intermediate segments look for an existing child; when idx + 1 equals
                // segments.Length this is skipped.
                foreach (XmlNode n in node.ChildNodes)
                {
                    //if a node with that name is found
                    if (n.Name == segments[idx])
                    {
                        //we have to go in deeper (might already exist)
                        return InsertNode(n, segments, idx + 1);
                    }
                }
            }

            /* if the idx is less then the segments lenght or the 
             * xpath in the child nodes couldn't be matched */

            //grab the document object
            XmlDocument doc = node.OwnerDocument;

            //lets create whats currently needed
            element = doc.CreateElement(segments[idx]);

            //add it to the current node
            node.AppendChild(element);

            //lets dig deeper (obviously this doesn't exist either)
            return InsertNode(element, segments, idx + 1);
        }

        /// <summary>
        /// The result is kept in an instance field, so one instance must not validate on two
        /// threads at once. The given xml text is checked against the schema, which is read from a
        /// fixed path three folders above the application base directory.
        /// </summary>
        public bool ValidateXml(string xml)
        {
            // Reset so an earlier failure does not carry over.
            IsValidFilterXML = true;

            //Creting a reader for the Filter XML document
            XmlReader filterXmlReader = XmlReader.Create(new System.IO.StringReader(xml));
            XmlValidatingReader valReader = new XmlValidatingReader(filterXmlReader);
            string filterSchema = AppDomain.CurrentDomain.BaseDirectory + "..\\..\\..\\cyreVex.Framework\\ServerFilterSchema.xsd";

            // With the ValidationEventHandler attached below, schema problems go to the handler
            // and reading continues instead of throwing; malformed XML still throws XmlException.
            valReader.Schemas.Add(null, filterSchema);

            //Seting the validation for the xml. The xml will be checked against the schema to which it is mapped.
            valReader.ValidationType = ValidationType.Schema;

            //Handling the validation error with the delegate
            valReader.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(valReader_ValidationEventHandler);

            //Reading through the XML
            while (valReader.Read())
            {

            }

            valReader.Close();

            return IsValidFilterXML;
        }

        private void valReader_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            // Any reported event, warning or error, marks the document invalid.
            IsValidFilterXML = false;
        }
    }
}
