/*
 * Passes a filter XML document to vaSCCMProvider and returns whatever its getData and GetSchema
 * give back. getServerInfo separately lists the ids of server elements under a server-info section
 * whose type is SCCM.
 */
using System.Xml;
using System.Data;
using System.Collections.Specialized;
using System.Collections;
using cyreVex.Providers.cyreVex.Providers;
namespace cyreVex.Providers
{
    /// <summary>
    /// Summary description for SCCMProvider
    /// </summary>
    public class SCCMProvider : ServerProvider
    {
        #region Constructor

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
        }

        #endregion
        public override System.Data.DataSet GetData(System.Xml.XmlDocument FilterXML)
        {

            getServerInfo(FilterXML);
            vaSCCMProvider sccmService = new vaSCCMProvider();

            return sccmService.getData(FilterXML.OuterXml);

        }

        public override string GetSchema()
        {
            vaSCCMProvider sccmService = new vaSCCMProvider();
            return sccmService.GetSchema();
        }



        /// <summary>
        /// Walks /cyreVex/va-serverinfo/server in document order and keeps the id of each server
        /// whose parent has type SCCM, compared case-sensitively. Inserting at the running count
        /// appends. A server without an id, or a parent without a type, throws.
        /// </summary>
        public ArrayList getServerInfo(XmlDocument xDoc)
        {
            string typeName = "SCCM";
            XmlNodeList xmlServerInfoList = xDoc.SelectNodes("/cyreVex/va-serverinfo/server");

            ArrayList objAl = new ArrayList();
            int i = 0;
            foreach (XmlNode Serverinstance in xmlServerInfoList)
            {
                if (Serverinstance.ParentNode.Attributes.GetNamedItem("type").Value == typeName)
                {
                    objAl.Insert(i, Serverinstance.Attributes.GetNamedItem("id").Value);
                    i++;
                }
            }
            return objAl;
        }



    }
}
