/*
 * Reads the server list XML named by the ServerListPath app setting and pulls the server types out
 * of such a document. Both methods add their trace to a vaCustomException and wrap any other
 * exception in one.
 */
using System;
using System.Xml;
using System.Collections;
using System.Configuration;

using cyreVex.ExceptionHandler;

namespace cyreVex.Framework
{
    public class ConfigReader
    {
        const string mClassName = "ConfigReader";

        public string GetDefaultServerFilterXML()
        {
            try
            {
                // The setting is appended as-is to the base directory; a missing setting
                // concatenates as empty, so Load is given the directory itself and fails.
                string path = AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.AppSettings["ServerListPath"];
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(path);
                return xDoc.OuterXml;
            }
            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "GetDefaultServerFilterXML");
                throw ex;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "GetDefaultServerFilterXML");
            }

        }

        public ArrayList GetServerInfo(XmlDocument ServerList)
        {
            try
            {
                // An absolute path, so the root element must be cyreVex; any other root yields an
                // empty list.
                XmlNodeList servers = ServerList.SelectNodes("/cyreVex/va-servertype/va-servers");
                ArrayList serverTypes = new ArrayList();
                foreach (XmlNode node in servers)
                {
                    // Adds one entry per va-servers element, read from its va-servertype parent,
                    // so a type with two such elements appears twice; a parent without a type
                    // attribute throws.
                    serverTypes.Add(node.ParentNode.Attributes.GetNamedItem("type").Value);
                }
                return serverTypes;
            
            }
            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "GetServerInfo");
                throw ex;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "GetServerInfo");
            }
        }
    }
}
