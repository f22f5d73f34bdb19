/*
 * Configuration section whose providers child element holds the provider settings that
 * ProviderManager instantiates as server providers.
 */
using System.Configuration;

namespace cyreVex.Framework
{
	public class SectionConfig : ConfigurationSection
    {
        /// <summary>
        /// gets the provider collection
        /// </summary>
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get { return (ProviderSettingsCollection)base["providers"]; }
        }
    }
}
