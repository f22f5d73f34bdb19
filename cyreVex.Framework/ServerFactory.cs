/*
 * Gathers data from server providers into one DataSet and fetches a provider's schema string.
 * Providers are found by type name in ProviderManager.Providers, and their GetData or GetSchema
 * method is called by reflection. CreateData uses the filter document passed to the constructor;
 * the parameterless constructor leaves it unset, so GetServerInfo fails on it. Failures come out
 * as vaCustomException carrying this class's trace.
 */
using System;
using System.Xml;
using System.Collections;
using System.Data;

using cyreVex.ExceptionHandler;
using cyreVex.Providers;
using System.Reflection;

namespace cyreVex.Framework
{
    public class ServerFactory
    {
        const string mClassName = "ServerFactory";
        XmlDocument mServerList;

        public ServerFactory()
        {
        }

        public ServerFactory(XmlDocument serverList)
        {
            mServerList = serverList;
        }

        public DataSet CreateData()
        {
            DataSet ds = new DataSet();
            ConfigReader cr = new ConfigReader();
            ArrayList serverTypes;
            try
            {
                serverTypes = cr.GetServerInfo(mServerList);
                // This is Invoke's argument list, so each provider's GetData must take exactly
                // this one XmlDocument.
                XmlDocument[] xDoc = {mServerList};


                // GetServerInfo gives a type once per listed server; each type is queried once,
                // since its provider reads all of its servers from the filter.
                ArrayList queried = new ArrayList();
                foreach (String serverType in serverTypes)
                {
                    if (queried.Contains(serverType)) continue;
                    queried.Add(serverType);
                    // A type with no configured provider gives null from the indexer, so GetType
                    // throws and the error is wrapped below.
                    Type mType = ProviderManager.Providers[serverType].GetType();
                    MethodInfo mInfo = mType.GetMethod("GetData");
                    // Merge joins tables by name, so providers that return a table of the same
                    // name fill one table in ds.
                    ds.Merge((DataSet)mInfo.Invoke(ProviderManager.Providers[serverType], xDoc));
                }
                return ds;
            }
            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "CreateData");
                throw ex;
            }
            catch (Exception ex)
            {
                // Reflection wraps errors from the invoked method in an inner exception; that
                // inner exception is rethrown as a vaCustomException with this trace.
                if (ex.InnerException != null)
                {
                    // A provider error that is not a vaCustomException is wrapped from the inner
                    // exception, leaving the reflection wrapper out.
                    vaCustomException ca = ex.InnerException as vaCustomException;
                    if (ca == null) throw new vaCustomException(ex.InnerException, mClassName, "CreateData");
                    ca.AddTrace(mClassName, "CreateData");
                    throw ca;
                }
                throw new vaCustomException(ex, mClassName, "CreateData");
            }
        }

        public string GetFieldsData(string serverType)
        {
            try
            {
                Type mType = ProviderManager.Providers[serverType].GetType();
                MethodInfo mInfo = mType.GetMethod("GetSchema");
                // A null argument list means GetSchema is called with no parameters.
                return (string)mInfo.Invoke(ProviderManager.Providers[serverType],null);
            }
            catch (vaCustomException ex)
            {
                ex.AddTrace(mClassName, "GetSchema");
                throw ex;
            }
            catch (Exception ex)
            {
                // The reflection wrapper is unwrapped the same way as in CreateData.
                if (ex.InnerException != null)
                {
                    vaCustomException ca = ex.InnerException as vaCustomException;
                    if (ca == null) throw new vaCustomException(ex.InnerException, mClassName, "GetSchema");
                    ca.AddTrace(mClassName, "GetSchema");
                    throw ca;
                }
                throw new vaCustomException(ex, mClassName, "CreateData");
            }
        }
    }
}
