// Stand-in for the SCCM web service (its client proxy class vaSCCMProvider) that SCCMProvider calls.
// The service's field configuration is <SCCM_DATA_DIR>/SCCMConfig.xml, in the shape of the SCOM config;
// each SCCM server's content is <SCCM_DATA_DIR>/<server>.xml:
//   <sccmserver><FieldName><row><col name="Attribute">value</col>...</row></FieldName>...</sccmserver>
using System;
using System.Data;
using System.IO;
using System.Web.Services.Protocols;
using System.Xml;

namespace cyreVex.Providers.cyreVex.Providers
{
    public class vaSCCMProvider
    {
        static string DataFile(string name)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("SCCM_DATA_DIR") ?? "", name + ".xml");
        }

        /// <summary>
        /// One table per selected SCCM field, named "SCCM-" and the field name in capitals, its columns the
        /// selected attributes, its rows those of every selected SCCM server.
        /// </summary>
        public DataSet getData(string filterXml)
        {
            XmlDocument filter = new XmlDocument();
            filter.LoadXml(filterXml);
            DataSet result = new DataSet();
            XmlNodeList fields = filter.SelectNodes("/cyreVex/va-servertype[@type='SCCM']/va-filter/va-field");
            foreach (XmlElement field in fields)
            {
                DataTable table = result.Tables.Add("SCCM-" + field.GetAttribute("fieldname").ToUpperInvariant());
                foreach (XmlElement attribute in field.SelectNodes("va-filterattribute"))
                    table.Columns.Add(attribute.GetAttribute("filtername"));
            }
            foreach (XmlAttribute server in filter.SelectNodes("/cyreVex/va-servertype[@type='SCCM']/va-servers/@id"))
            {
                if (!File.Exists(DataFile(server.Value)))
                    throw new SoapException("SCCM server '" + server.Value + "' is not known to the service.", SoapException.ServerFaultCode);
                XmlDocument content = new XmlDocument();
                content.Load(DataFile(server.Value));
                foreach (XmlElement field in fields)
                {
                    DataTable table = result.Tables["SCCM-" + field.GetAttribute("fieldname").ToUpperInvariant()];
                    foreach (XmlElement row in content.DocumentElement.SelectNodes(field.GetAttribute("fieldname") + "/row"))
                    {
                        DataRow dataRow = table.NewRow();
                        foreach (XmlElement col in row.SelectNodes("col"))
                            if (table.Columns.Contains(col.GetAttribute("name")))
                                dataRow[col.GetAttribute("name")] = col.InnerText;
                        table.Rows.Add(dataRow);
                    }
                }
            }
            return result;
        }

        public string GetSchema()
        {
            XmlDocument config = new XmlDocument();
            config.Load(DataFile("SCCMConfig"));
            return config.OuterXml;
        }
    }
}
