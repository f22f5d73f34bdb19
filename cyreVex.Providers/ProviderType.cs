/*
 * Defines three server kinds: SCOM, SCCM and RETAIL, with no other members.
 */
using System.Configuration.Provider;
using cyreVex.Providers;

namespace cyreVex.Providers
{
    public enum ProviderType
    {
        SCOM,
        SCCM,
        RETAIL
    }
}
