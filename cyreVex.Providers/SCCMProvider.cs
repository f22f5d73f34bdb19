using System.Xml;
using System.Data;
using System.Collections.Specialized;
using System.Collections;
using cyreVex.Providers.cyreVex.Providers;
namespace cyreVex.Providers
{
    /// <summary>
    /// Summary description for vaSCCMProvider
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

            DataSet cds = new DataSet();
            ArrayList vaSupp = new ArrayList();
            // The returned server list is not used; the call only walks the request.
            getServerInfo(FilterXML);
            global::cyreVex.Providers.cyreVex.Providers.vaSCCMProvider vasop1 = new global::cyreVex.Providers.cyreVex.Providers.vaSCCMProvider();

            // The request is passed on as serialized XML text to the component that does the work.
            cds=vasop1.getData(FilterXML.OuterXml); 

            return cds;

        }

        public override string GetSchema()
        {
            global::cyreVex.Providers.cyreVex.Providers.vaSCCMProvider vasop1 = new global::cyreVex.Providers.cyreVex.Providers.vaSCCMProvider();
            return vasop1.GetSchema();
        }



        /// <summary>
        /// Returns the ids of servers under a va-serverinfo element whose type is "SCCM", in
        /// document order.
        /// </summary>
        public ArrayList getServerInfo(XmlDocument xDoc)
        {
            string typeName = "SCCM";
            XmlNodeList xmlServerInfoList = xDoc.SelectNodes("/cyreVex/va-serverinfo/server");

            ArrayList objAl = new ArrayList();
            int i = 0;
            foreach (XmlNode Serverinstance in xmlServerInfoList)
            {
                // Throws if a parent node has no type attribute.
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
