/*
 * Looks up Active Directory user accounts for the current tenant: a wildcard search that returns
 * matching users, a check that a DOMAIN\name and email pair exists, and a fetch of one user's
 * profile fields. Each public method reads the tenant's "ActiveDirectory" authentication setting
 * as JSON unless noSettingCheck is true. It then binds to the configured server either with
 * decrypted service credentials under Windows impersonation or as the process identity. When the
 * setting is missing or incomplete, it binds to the default directory entry instead. The searches
 * go through GetUserDetails or GetListOfUsersFromAD, which build escaped LDAP filters. Results
 * come back in a ServiceResponse marked Ok or NotFound.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text;
using System.Threading.Tasks;
using System.Web.Hosting;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.UG.Services
{
    /// <summary>
    /// All four fields are set only in the constructor and only read afterwards, so the public
    /// methods carry no state from one call to the next.
    /// </summary>
    public class UserDirectoryService : IUserDirectoryService
    {
        private readonly ILogger<UserDirectoryService> logger;
        private readonly IApplicationDefaultsService applicationDefaultsService;
        /// <summary>
        /// Only TenantId.Value is read from this context; it selects whose directory settings are
        /// loaded, and .Value requires a tenant id to be set whenever the settings lookup runs.
        /// </summary>
        private readonly FinxContext finxContext = null;

        /// <summary>
        /// Used only to decrypt the stored service-account password with
        /// SharedInfraConstants.EncryptionKey before it is used to impersonate and bind.
        /// </summary>
        private IEncryption encryption = null;
        
        public UserDirectoryService(ILogger<UserDirectoryService> logger, IApplicationDefaultsService applicationDefaultsService, IEncryption encryption, FinxContext finxContext)
        {
            this.logger = logger;
            this.applicationDefaultsService = applicationDefaultsService;
            this.encryption = encryption;
            this.finxContext = finxContext;
        }
        /// <summary>
        /// Method to fetch list of users matching wildcard search when Basic settings auth is used
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="noSettingCheck"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<UserModelLdap[]>> GetLdapUserList(string userName, bool noSettingCheck = false)
        {
            // Search order: an empty userName goes straight to NotFound. With noSettingCheck true,
            // the default directory binding is searched. Otherwise the tenant settings are loaded;
            // a complete setting searches the configured server, and any other case falls back to
            // the default binding.
            logger.LogDebug("Entering");
            ServiceResponse<UserModelLdap[]> response = new ServiceResponse<UserModelLdap[]>();
            // Chooses between impersonating the configured account and searching as the process
            // identity; it keeps its false default when no settings are read.
            bool useAppPool = false;
            // Becomes true only when server, domain and organizational unit are all non-empty; it
            // is what routes a missing or partial setting to the default-binding search below.
            bool ldapSettingsPresent = false;
            if (!string.IsNullOrEmpty(userName))
            {
                // Get LDAP Settings for LDAP connection
                if (!noSettingCheck)
                {
                    // The setting is stored system-wide under the Authentication category with the
                    // key "ActiveDirectory", scoped to the current tenant.
                    var ldapSettings = await applicationDefaultsService.GetGlobalApplicationDefaultByKey((byte)AppDefaultType.SystemWide, (byte)AppDefaultCategory.Authentication, finxContext.TenantId.Value, "ActiveDirectory");
                    if (ldapSettings != null && ldapSettings.Result != null && ldapSettings.Result.KeyValue != null)
                    {
                        // Convert Settings to JObject
                        var settings = JObject.Parse(ldapSettings.Result.KeyValue);

                        // Get details for LDAP Connection
                        var serverName = settings["ServerName"].ToString();
                        // A missing Username or Password key becomes null rather than an empty
                        // string.
                        var username = settings["Username"] != null ? settings["Username"].ToString() : null;
                        var password = settings["Password"] != null ? settings["Password"].ToString() : null;
                        // The stored password is encrypted, so it is decrypted only when something
                        // is present; a null or empty value is passed on unchanged.
                        if (!string.IsNullOrEmpty(password))
                            password = encryption.DecryptString(password, SharedInfraConstants.EncryptionKey);
                        var domain = settings["Domain"].ToString();
                        var orgUnit = settings["OrganizationalUnit"].ToString();
                        // An explicit cast of the JSON token, so UseAppPool must hold a boolean
                        // value in the setting.
                        useAppPool = (bool)settings["UseAppPool"];

                        // This search requires the server name as well. CheckLdapUserDetails and
                        // FetchLdapUserDetails only require domain and organizational unit.
                        if (!string.IsNullOrEmpty(serverName) && !string.IsNullOrEmpty(orgUnit) && !string.IsNullOrEmpty(domain))
                        {
                            ldapSettingsPresent = true;
                            var userList = new List<UserModelLdap>();
                            if (!useAppPool)
                            {
                                // The configured account is logged on to obtain a Windows token,
                                // so the directory search runs as that account instead of the
                                // process identity.
                                Impersonator imp = new Impersonator();
                                var userToken = imp.GetWindowsTokenForImpersonation(username, password, domain);
                                // Inside this block the thread acts as the token's identity, and
                                // the same credentials are also handed to the DirectoryEntry bind.
                                using (HostingEnvironment.Impersonate(userToken))
                                {
                                    userList = GetListOfUsersFromAD(userName, serverName, domain, orgUnit, username, password);
                                    // The token handle is closed while still inside the block,
                                    // just before the impersonation context is disposed and the
                                    // original identity returns.
                                    Impersonator.CloseHandle(userToken);
                                }
                            }
                            else
                            {
                                // Null credentials make the DirectoryEntry bind with the current
                                // process identity.
                                userList = GetListOfUsersFromAD(userName, serverName, domain, orgUnit, null, null);
                            }

                            // GetListOfUsersFromAD always returns a list object, so this branch
                            // runs after every completed search. No matches yields Ok with an
                            // empty array rather than NotFound.
                            if (userList != null || userList.Count > 0)
                            {
                                response.ResponseStatus = ResponseStatus.Ok;
                                response.Result = userList.ToArray();
                                logger.LogDebug("Get LDAP user list successful,details {0}", response.Result);
                                logger.LogDebug("Exiting");
                                return response;
                            }
                        }
                    }

                    //Fetch details using from LDAP without connection. this is applicable to parent credentails flow
                    if (!ldapSettingsPresent)
                    {
                        var userList = new List<UserModelLdap>();
                        userList = GetListOfUsersFromAD(userName);
                        if (userList != null || userList.Count > 0)
                        {
                            response.ResponseStatus = ResponseStatus.Ok;
                            response.Result = userList.ToArray();
                            logger.LogDebug("Get LDAP user list successful,details {0}", response.Result);
                            logger.LogDebug("Exiting");
                            return response;
                        }
                    }

                }
                else
                {
                    // With noSettingCheck the tenant settings are never read, so no tenant id is
                    // needed on this path.
                    var userList = new List<UserModelLdap>();
                    userList = GetListOfUsersFromAD(userName);
                    if (userList != null || userList.Count > 0)
                    {
                        response.ResponseStatus = ResponseStatus.Ok;
                        response.Result = userList.ToArray();
                        logger.LogDebug("Get LDAP user list successful,details {0}", response.Result);
                        logger.LogDebug("Exiting");
                        return response;
                    }
                }

            }
            // Each search branch above returns, so this point is reached only for a null or empty
            // userName, yet it still reports the settings-unavailable error.
            response.ResponseStatus = ResponseStatus.NotFound;
            response.AddError("AD_Settings_NotPresent", "Active Directory Settings UnAvailable");
            logger.LogDebug("LDAP Connection not present");
            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Method to validate user name and email against LDAP when Basic settings auth is used
        /// </summary>
        /// <param name="userDetails"></param>
        /// <param name="noSettingCheck"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<bool>> CheckLdapUserDetails(UserModelLdap userDetails, bool noSettingCheck = false)
        {
            // Expects UserName as DOMAIN\name. It looks the name up and accepts only a user whose
            // directory domain matches the given domain and whose directory mail is empty or
            // equals the given Email. Settings handling mirrors GetLdapUserList, but a complete
            // setting here needs only domain and organizational unit.
            logger.LogDebug("Entering");
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            bool ldapSettingsPresent = false;
            if (userDetails != null)
            {
                UserModel user = null;
                // Both stay empty when UserName is null or empty; the lookup then runs with an
                // empty name and no domain check.
                var actualUserName = string.Empty;
                var actualDomain = string.Empty;
                if (!string.IsNullOrEmpty(userDetails.UserName))
                {
                    // For example "CORP\jdoe" splits into "CORP" and "jdoe"; a name with more
                    // backslashes keeps only its first two parts.
                    var userParts = userDetails.UserName.Split(new[] { @"\" }, StringSplitOptions.None);
                    // A name with no backslash is rejected at once with Invalid_User_Details,
                    // before any settings or directory access and without the exit log.
                    if (userParts.Length > 1 && userParts[1] != null)
                    {
                        actualDomain = userParts[0];
                        actualUserName = userParts[1];
                    }
                    else
                    {
                        response.ResponseStatus = ResponseStatus.NotFound;
                        response.AddError("Invalid_User_Details", "User Details you entered are not valid");
                        logger.LogDebug("User Details are not valid");
                        return response;
                    }
                }

                // Get LDAP Settings for LDAP connection
                if (!noSettingCheck)
                {                    
                    var ldapSettings = await applicationDefaultsService.GetGlobalApplicationDefaultByKey((byte)AppDefaultType.SystemWide, (byte)AppDefaultCategory.Authentication, finxContext.TenantId.Value, "ActiveDirectory");
                    if (ldapSettings.Result != null && ldapSettings.Result.KeyValue != null)
                    {
                        // Convert Settings to JObject
                        var settings = JObject.Parse(ldapSettings.Result.KeyValue);

                        // Get details for LDAP Connection
                        var serverName = settings["ServerName"].ToString();
                        var username = settings["Username"] != null ? settings["Username"].ToString() : null;
                        var password = settings["Password"] != null ? settings["Password"].ToString() : null;
                        if (!string.IsNullOrEmpty(password))
                        {
                            password = encryption.DecryptString(password, SharedInfraConstants.EncryptionKey);
                        }
                        var domain = settings["Domain"].ToString();
                        var orgUnit = settings["OrganizationalUnit"].ToString();
                        var useAppPool = (bool)settings["UseAppPool"];

                        // An empty ServerName is allowed here; GetUserDetails then binds to the
                        // default directory entry while still using the configured credentials for
                        // impersonation.
                        if (!string.IsNullOrEmpty(orgUnit) && !string.IsNullOrEmpty(domain))
                        {
                            ldapSettingsPresent = true;

                            if (!useAppPool)
                            {
                                Impersonator imp = new Impersonator();
                                var userToken = imp.GetWindowsTokenForImpersonation(username, password, domain);
                                using (HostingEnvironment.Impersonate(userToken))
                                {
                                    // Passing actualDomain makes the helper reject a user whose
                                    // path domain differs, compared case-insensitively, so "CORP"
                                    // matches a path domain "corp".
                                    user = GetUserDetails(actualUserName, serverName, domain, orgUnit, username, password, userDetails.Email, actualDomain, true);
                                    // A directory user with an empty mail is still accepted; only
                                    // a non-empty mail that differs from the requested one,
                                    // ignoring case, clears the match.
                                    if (user != null && !string.IsNullOrEmpty(user.Email) && !user.Email.Equals(userDetails.Email, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        user = null;
                                    }
                                    Impersonator.CloseHandle(userToken);
                                }
                            }
                            else
                            {
                                user = GetUserDetails(actualUserName, serverName, domain, orgUnit, null, null, userDetails.Email, actualDomain, true);
                                if (user != null && !string.IsNullOrEmpty(user.Email) && !user.Email.Equals(userDetails.Email, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    user = null;
                                }
                            }

                            // Once the setting is usable the answer is final; a miss here does not
                            // fall back to the default-binding search.
                            if (user != null)
                            {
                                response.ResponseStatus = ResponseStatus.Ok;
                                response.Result = true;
                                logger.LogDebug("LDAP Settings for user present");
                                return response;
                            }
                            else
                            {
                                response.ResponseStatus = ResponseStatus.NotFound;
                                response.AddError("Invalid_User_Details", "User Details you entered are not valid");
                                logger.LogDebug("User Details are not valid");
                                return response;
                            }
                        }
                    }

                    if (!ldapSettingsPresent)
                    {
                        // Empty server, domain, unit and credentials bind to the default directory
                        // entry as the current identity; the domain and email rules are the same
                        // as above.
                        user = GetUserDetails(actualUserName, "", "", "", "", "", userDetails.Email, actualDomain, true);
                        // Rejects when no user was found or when the found user has a non-empty
                        // mail that differs from the requested one.
                        if (user == null || (user != null && !string.IsNullOrEmpty(user.Email) && !user.Email.Equals(userDetails.Email, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            response.ResponseStatus = ResponseStatus.NotFound;
                            response.AddError("Invalid_User_Details", "User Details you entered are not valid");
                            logger.LogDebug("User Details are not valid");
                            return response;
                        }
                        if(user != null)
                        {
                            response.ResponseStatus = ResponseStatus.Ok;
                            response.Result = true;
                            logger.LogDebug("LDAP Settings for user present");
                            return response;
                        }
                    }

                }
                else
                {
                    user = GetUserDetails(actualUserName, "", "", "", "", "", userDetails.Email, actualDomain, true);
                    if (user == null || (user != null && !string.IsNullOrEmpty(user.Email) && !user.Email.Equals(userDetails.Email, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        response.ResponseStatus = ResponseStatus.NotFound;
                        response.AddError("Invalid_User_Details", "User Details you entered are not valid");
                        logger.LogDebug("User Details are not valid");
                        return response;
                    }
                    if (user != null)
                    {
                        response.ResponseStatus = ResponseStatus.Ok;
                        response.Result = true;
                        logger.LogDebug("LDAP Settings for user present");
                        return response;
                    }
                }

            }
            // Reached only when userDetails is null; Result is false and, unlike the other
            // NotFound paths, no error entry is added.
            response.ResponseStatus = ResponseStatus.NotFound;
            response.Result = false;
            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Method to fetch user LDAP details when Basic settings auth is present
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="email"></param>
        /// <param name="noSettingCheck"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<UserModel>> FetchLdapUserDetails(string userName, string email, bool noSettingCheck = false)
        {
            // Returns the profile of the account whose sAMAccountName equals userName, with the
            // same settings, impersonation and fallback flow as the other methods. No domain part
            // is checked here. Email only narrows the choice among matching entries, and an entry
            // with no mail still qualifies.
            logger.LogDebug("Entering");
            ServiceResponse<UserModel> response = new ServiceResponse<UserModel>();
            bool ldapSettingPresent = false;
            if (!string.IsNullOrEmpty(userName))
            {
                UserModel user;
                // Get LDAP Settings for LDAP connection
                if (!noSettingCheck)
                {
                    var ldapSettings = await applicationDefaultsService.GetGlobalApplicationDefaultByKey((byte)AppDefaultType.SystemWide, (byte)AppDefaultCategory.Authentication, finxContext.TenantId.Value, "ActiveDirectory");
                    if (ldapSettings != null && ldapSettings.Result != null && ldapSettings.Result.KeyValue != null)
                    {
                        // Convert Settings to JObject
                        var settings = JObject.Parse(ldapSettings.Result.KeyValue);

                        // Get details for LDAP Connection
                        var serverName = settings["ServerName"].ToString();
                        var username = settings["Username"] != null ? settings["Username"].ToString() : null;
                        var password = settings["Password"] != null ? settings["Password"].ToString() : null;
                        if (!string.IsNullOrEmpty(password))
                        {
                            password = encryption.DecryptString(password, SharedInfraConstants.EncryptionKey);
                        }
                        var domain = settings["Domain"].ToString();
                        var orgUnit = settings["OrganizationalUnit"].ToString();
                        var useAppPool = (bool)settings["UseAppPool"];

                        // As in CheckLdapUserDetails, an empty server name here means a
                        // default-entry bind under the configured credentials.
                        if (!string.IsNullOrEmpty(orgUnit) && !string.IsNullOrEmpty(domain))
                        {
                            ldapSettingPresent = true;
                            
                            if (!useAppPool)
                            {
                                Impersonator imp = new Impersonator();
                                var userToken = imp.GetWindowsTokenForImpersonation(username, password, domain);
                                using (HostingEnvironment.Impersonate(userToken))
                                {
                                    // No userDomain is passed, so the helper skips the domain
                                    // comparison and only the account name and email narrowing
                                    // apply.
                                    user = GetUserDetails(userName, serverName, domain, orgUnit, username, password, email);
                                    Impersonator.CloseHandle(userToken);
                                }
                            }
                            else
                            {
                                user = GetUserDetails(userName, serverName, domain, orgUnit, null, null, email);
                            }

                            // With usable settings a miss is final; the default-binding fallback
                            // below is not tried.
                            if (user != null)
                            {
                                response.ResponseStatus = ResponseStatus.Ok;
                                response.Result = user;
                                logger.LogDebug("Fetching LDAP user details successful, details {0} ", response.Result);
                                logger.LogDebug("Exiting");
                                return response;
                            }
                            else
                            {
                                response.ResponseStatus = ResponseStatus.NotFound;
                                response.AddError("Invalid_User_Details", "User Details you entered are not valid");
                                logger.LogDebug("Invalid user details");
                                logger.LogDebug("Exiting");
                                return response;
                            }
                        }
                    }

                    //Fetch details using from LDAP without connection. this is applicable to parent credentails flow
                    if (!ldapSettingPresent)
                    {                       
                        // Null server and credentials bind to the default directory entry as the
                        // current identity.
                        user = GetUserDetails(userName, null, null, null, null, null, email);
                        if (user != null)
                        {
                            response.ResponseStatus = ResponseStatus.Ok;
                            response.Result = user;
                            logger.LogDebug("Fetching LDAP user details successful, details {0} ", response.Result);
                            logger.LogDebug("Exiting");
                            return response;
                        }
                        else
                        {
                            response.ResponseStatus = ResponseStatus.NotFound;
                            response.AddError("Invalid_User_Details", "User Details you entered are not valid");
                            logger.LogDebug("Invalid user details");
                            logger.LogDebug("Exiting");
                            return response;
                        }
                    }
                }
                else
                {                    
                    user = GetUserDetails(userName, null, null, null, null, null, email);
                    if (user != null)
                    {
                        response.ResponseStatus = ResponseStatus.Ok;
                        response.Result = user;
                        logger.LogDebug("Fetching LDAP user details successful, details {0} ", response.Result);
                        logger.LogDebug("Exiting");
                        return response;
                    }
                    else
                    {
                        response.ResponseStatus = ResponseStatus.NotFound;
                        response.AddError("Invalid_User_Details", "User Details you entered are not valid");
                        logger.LogDebug("Invalid user details");
                        logger.LogDebug("Exiting");
                        return response;
                    }
                }

            }
            // Only an empty userName reaches this point, because every search branch above
            // returns.
            response.ResponseStatus = ResponseStatus.NotFound;
            response.AddError("AD_Settings_NotPresent", "Active Directory Settings UnAvailable");
            logger.LogDebug("AD settings not present");
            response.Result = null;
            logger.LogDebug("Exiting");
            return response;
        }



        /// <summary>
        /// Returns one user whose sAMAccountName equals userNameFilter, or null. When userDomain is
        /// given, the domain read from the entry's path must also match. It binds to the given
        /// server or to the default entry, searches the whole subtree, picks an entry, and disposes
        /// every directory object it created before returning.
        /// </summary>
        private UserModel GetUserDetails(string userNameFilter, string serverName = "", string domain = "", string orgUnit = "", string username = "", string password = "", string emailFilter = null, string userDomain = null, bool emailFilterFlag = false)
        {
            logger.LogDebug("Entering");
            DirectoryEntry entry = null;
            DirectorySearcher search = null;
            SearchResultCollection resFilter = null;
            var isUserFound = false;
            // Both anr and sAMAccountName must equal the escaped value, so this is an exact
            // account-name match rather than a prefix search.
            string ldapFilter = string.Format("(&(objectCategory=person)(objectClass=user)(anr={0})(sAMAccountName={0}))", EscapeLdapFilterValue(userNameFilter));
            if (!String.IsNullOrEmpty(serverName))
            {
                entry = new DirectoryEntry("LDAP://" + serverName + "/DC=" + domain + "," + orgUnit,
                                    username, password, AuthenticationTypes.Secure);
            }
            else
            {
                // With no server name the parameterless entry binds to the default domain as the
                // current identity, and any credentials passed in are not used for the bind.
                entry = new DirectoryEntry();
            }
            search = new DirectorySearcher(entry);
            search.Filter = ldapFilter;
            search.SearchScope = System.DirectoryServices.SearchScope.Subtree;
            resFilter = search.FindAll();
            var u = (UserModel)null;
            var path = string.Empty;
            
            if (resFilter != null)
            {
                DirectoryEntry foundEntry = null;
                foreach (SearchResult resEnt in resFilter)
                {
                    // Only the last fetched entry is kept, so the previous one is disposed before
                    // it is replaced.
                    if (foundEntry != null) foundEntry.Dispose();
                    foundEntry = resEnt.GetDirectoryEntry();
                    // With an email filter, the first entry whose mail is empty or equal to the
                    // filter, ignoring case, is chosen and the loop stops. An entry with a
                    // different mail is skipped, leaving isUserFound false if it is the last one.
                    if(emailFilter != null)
                    {
                        var foundEmail = foundEntry.Properties["mail"].Value != null ? foundEntry.Properties["mail"].Value.ToString() : string.Empty;
                        if (!string.IsNullOrEmpty(foundEmail) && !string.Equals(foundEmail,emailFilter,StringComparison.InvariantCultureIgnoreCase))
                        {
                            isUserFound = false;
                            continue;
                        }
                        isUserFound = true;
                        break;
                    }
                    // Without an email filter every result sets the flag and the loop continues,
                    // so the last result returned by the search is the one used.
                    isUserFound = true;
                }
                if (isUserFound)
                {
                    u = new UserModel();
                    path = foundEntry.Path.ToString().Split(new string[] { ",DC=" }, StringSplitOptions.None)[1];
                    u.Email = foundEntry.Properties["mail"].Value != null ? foundEntry.Properties["mail"].Value.ToString() : string.Empty;
                    u.UserName = foundEntry.Properties["sAMAccountName"].Value != null ? foundEntry.Properties["sAMAccountName"].Value.ToString() : string.Empty;
                    // The account name is prefixed with that domain, so "jdoe" becomes
                    // "corp\jdoe".
                    u.UserName = !string.IsNullOrEmpty(path) ? path + @"\" + u.UserName : u.UserName;
                    u.FirstName = foundEntry.Properties["givenName"].Value != null ? foundEntry.Properties["givenName"].Value.ToString() : string.Empty;
                    u.LastName = foundEntry.Properties["sn"].Value != null ? foundEntry.Properties["sn"].Value.ToString() : string.Empty;
                    u.DisplayName = foundEntry.Properties["displayName"].Value != null ? foundEntry.Properties["displayName"].Value.ToString() : string.Empty;
                    u.Designation = foundEntry.Properties["title"].Value != null ? foundEntry.Properties["title"].Value.ToString() : string.Empty;
                    u.Department = foundEntry.Properties["department"].Value != null ? foundEntry.Properties["department"].Value.ToString() : string.Empty;
                }
                if (foundEntry != null) foundEntry.Dispose();
            }
            // When nothing was found, path is still empty and any non-empty userDomain clears the
            // result; with a match, a differing domain discards it.
            if(!string.IsNullOrEmpty(userDomain) && !path.Equals(userDomain, StringComparison.InvariantCultureIgnoreCase))
            {
                logger.LogDebug("User Domain is not present");
                u = null;
            }
            if (!isUserFound)
            {
                logger.LogDebug("No User present matching details");
                u = null;
            }
            // The result collection, searcher and root entry are disposed on every path that gets
            // this far.
            if (resFilter != null) resFilter.Dispose();
            search.Dispose();
            entry.Dispose();
            logger.LogDebug("Exiting");
            return u;
        }

        /// <summary>
        /// Returns users whose sAMAccountName or mail contains userName, ignoring case. It first
        /// asks the directory for prefix matches on several name and mail attributes, then narrows
        /// those results on the client. It binds the same way as GetUserDetails.
        /// </summary>
        private List<UserModelLdap> GetListOfUsersFromAD(string userName, string serverName = "", string domain = "", string orgUnit = "", string username = "", string password = "")
        {
            logger.LogDebug("Entering");
            DirectoryEntry entry = null;
            DirectorySearcher search = null;
            SearchResultCollection resFilter = null;
            var userList = new List<UserModelLdap>();
            // The escaped search text is followed by an unescaped *, so it is a true prefix match
            // on anr, email, mail, givenName and sn.
            string ldapFilter = string.Format("(&(objectCategory=person)(objectClass=user)(|(anr={0}*)(email={0}*)(mail={0}*)(givenName={0}*)(sn={0}*)))", EscapeLdapFilterValue(userName));
            if (!String.IsNullOrEmpty(serverName))
            {
                entry = new DirectoryEntry("LDAP://" + serverName + "/DC=" + domain + "," + orgUnit,
                                    username, password, AuthenticationTypes.Secure);
            }
            else
            {
                entry = new DirectoryEntry();
            }
            search = new DirectorySearcher(entry);
            search.Filter = ldapFilter;
            search.SearchScope = System.DirectoryServices.SearchScope.Subtree;
            resFilter = search.FindAll();

            if (resFilter != null)
            {
                foreach (SearchResult resEnt in resFilter)
                {
                    // Each entry is read and disposed on the spot; the list holds plain
                    // UserModelLdap copies, not directory objects.
                    DirectoryEntry foundEntry = resEnt.GetDirectoryEntry();
                    var u = new UserModelLdap();
                    u.UserName = foundEntry.Properties["sAMAccountName"].Value != null ? foundEntry.Properties["sAMAccountName"].Value.ToString() : string.Empty;
                    u.Email = foundEntry.Properties["mail"].Value != null ? foundEntry.Properties["mail"].Value.ToString() : string.Empty;
                    u.FirstName = foundEntry.Properties["givenName"].Value != null ? foundEntry.Properties["givenName"].Value.ToString() : string.Empty;
                    u.LastName = foundEntry.Properties["sn"].Value != null ? foundEntry.Properties["sn"].Value.ToString() : string.Empty;
                    u.DisplayName = foundEntry.Properties["displayName"].Value != null ? foundEntry.Properties["displayName"].Value.ToString() : string.Empty;
                    foundEntry.Dispose();
                    if (u.UserName.ToUpper().Contains(userName.ToUpper()) || u.Email.ToUpper().Contains(userName.ToUpper()))
                    {
                        userList.Add(u);
                    }
                }
            }
            // Disposes the result collection, searcher and root entry once the list is built.
            if (resFilter != null) resFilter.Dispose();
            search.Dispose();
            entry.Dispose();
            logger.LogDebug("Exiting");
            return userList;
        }

        /// <summary>
        /// Escapes the characters that have meaning inside an LDAP filter value, backslash,
        /// asterisk, both parentheses and NUL, as a backslash plus two hex digits, so user input
        /// cannot add wildcards or filter clauses.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            // A null or empty value is returned unchanged; string.Format then inserts an empty
            // value into the filter.
            if (string.IsNullOrEmpty(value))
                return value;
            var escaped = new StringBuilder();
            foreach (var ch in value)
            {
                switch (ch)
                {
                    // For example "a*b(" becomes "a\2ab\28". Backslash has its own case, so an
                    // input backslash becomes "\5c" and is never read as the start of an escape.
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }
    }
}
