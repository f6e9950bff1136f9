/*
 * Sign-on kinds; NonSSO is 0, the default when nothing is set.
 */
namespace Talberen.Core.ServerInfrastructure
{
    public enum Ssotype
    {
        NonSSO,
        WindowsSSO,
        EpLogon,
        SiteMinder,
        X509,
        SAPSSO,
        Cybersafe
    }
}
