using System.Configuration;
using System.Configuration.Provider;
using System.Web;
using System.Web.Configuration;


using cyreVex.ExceptionHandler;
using cyreVex.Providers;

namespace cyreVex.Framework
{
    /// <summary>
    /// a class that will read the tag on the config file and send the provider list to a ProviderCollection
    /// </summary>
    public class ProviderManager
    {
        private static ServerCollection providerCollection;

        /// <summary>
        /// The static constructor runs once, before the first access to Providers, so configuration
        /// is read a single time per application domain.
        /// </summary>
        static ProviderManager()
        {
            InitializeProviders();
        }

        private static void InitializeProviders()
        {
            // The section must be registered under ServerGroup/ServerType; if it is absent the
            // cast result is null and building the providers fails.
            SectionConfig config = (SectionConfig)ConfigurationManager.GetSection("ServerGroup/ServerType");
            providerCollection = new ServerCollection();
            // Each configured provider must derive from ServerProvider.
            ProvidersHelper.InstantiateProviders(config.Providers, providerCollection, typeof(ServerProvider));
            providerCollection.SetReadOnly();
        }

        public static ServerCollection Providers
        {
            get { return providerCollection; }
        }
    }
}
