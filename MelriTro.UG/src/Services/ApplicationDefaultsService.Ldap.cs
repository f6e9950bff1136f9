using Microsoft.Extensions.Logging;
using System;
using System.DirectoryServices;
using MelriTro.SharedInfra.IServices;

namespace MelriTro.UG.Services
{
    public partial class ApplicationDefaultsService : IApplicationDefaultsService, IEmailSettingStore
    {
        /// <summary>
        /// Binds to the directory with the given AD settings, with the application pool's identity
        /// when useAppPool is "true", else with the given credentials; false when the bind or a
        /// search under the base fails.
        /// </summary>
        private bool TestADLdapConnection(string serverName, string username, string password, string domain, string orgUnit, string useAppPool)
        {
            string path = "LDAP://" + serverName + "/DC=" + domain + "," + orgUnit;
            bool appPool;
            bool.TryParse(useAppPool, out appPool);
            try
            {
                using (DirectoryEntry entry = appPool ? new DirectoryEntry(path) : new DirectoryEntry(path, username, password, AuthenticationTypes.Secure))
                using (DirectorySearcher search = new DirectorySearcher(entry))
                {
                    search.Filter = "(objectClass=*)";
                    search.SearchScope = SearchScope.Base;
                    return search.FindOne() != null;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "LDAP connection to " + serverName + " failed");
                return false;
            }
        }
    }
}
