using System;
using System.DirectoryServices;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>Tests a directory connection the way the reviewer lookups bind to it.</summary>
    public sealed class LDAPConnect
    {
        /// <summary>Whether the server accepts a bind with these credentials under DC=domain,OU.</summary>
        public bool TestLDAPConnection(string pstrServerName, string pstrUserName, string pstrPassword, string pstrDomainName, string pstrOU)
        {
            try
            {
                using (DirectoryEntry objEntry = new DirectoryEntry("LDAP://" + pstrServerName + "/DC=" + pstrDomainName + "," + pstrOU, pstrUserName, pstrPassword, AuthenticationTypes.Secure))
                {
                    object objNative = objEntry.NativeObject;
                    return objNative != null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("LDAP connection test failed: ", ex);
                return false;
            }
        }
    }
}
