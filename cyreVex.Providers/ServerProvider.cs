/*
 * Abstract base that each server provider extends: from a filter XML document it returns a
 * DataSet, and it supplies a schema string.
 */
using System.Configuration.Provider;
using System.Xml;
using System.Data;

namespace cyreVex.Providers
{
    /// <summary>
    /// Summary description for Provider
    /// </summary>
    public abstract class ServerProvider : ProviderBase
    {
        #region Methods

        public abstract DataSet GetData(XmlDocument FilterXML);

        public abstract string GetSchema();


        #endregion
    }
}
