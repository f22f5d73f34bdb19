/*
 * Provider collection holding the server providers; Add passes each provider straight to the base
 * collection.
 */
using System.Configuration.Provider;
using System.Web;
using System.Web.Configuration;

using cyreVex.ExceptionHandler;

namespace cyreVex.Framework
{
    public class ServerCollection : ProviderCollection
    {
        public override void Add(ProviderBase provider)
        {
            base.Add(provider);
        }
    }
}
