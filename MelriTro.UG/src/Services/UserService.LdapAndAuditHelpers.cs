/*
 * Looks up Active Directory users over LDAP, builds JSON or comma-separated audit strings for
 * users and groups, and answers permission checks. Both directory lookups follow the same steps.
 * They bind to the server, domain and orgUnit with the supplied credentials and run a subtree
 * search whose filter value passes through EscapeLdapFilterValue. They then copy a fixed set of
 * attributes into models and dispose the searcher, entries and result collection before returning.
 * The audit helpers only reshape data already loaded from the data layer. The authorization
 * members hand their checks to the authorization and user repositories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.DirectoryServices;
using AutoMapper;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;

using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.IServices;         // contracts
using MelriTro.DAL;
using MelriTro.Auth;
using MelriTro.Caching;



namespace MelriTro.UG.Services
{
    public partial class UserService : IUserService
    {
        #region UDT
        /// <summary>
        /// Turns one directory account into a UserModel, or returns null when nothing matches or
        /// the account's domain differs from userDomain.
        /// </summary>
        private UserModel GetUserDetails(string userNameFilter, string serverName, string domain, string orgUnit, string username, string password, string emailFilter = null, string userDomain = null, bool emailFilterFlag = false)
        {
            logger.LogDebug($"Entering", null);

            DirectoryEntry de = null;
            DirectorySearcher ds = null;
            SearchResultCollection src = null;

            // For Exchange Mail enabled Accounts
            String strFilter = String.Format("(&(objectCategory=person)(objectClass=user)(anr={0}))", EscapeLdapFilterValue(userNameFilter));

            // With the flag set, the fuzzy anr match is replaced by an exact sAMAccountName match.
            if (emailFilterFlag)
            {
                //For SAP UME Exchange Enabled Accounts Only
                //Referred [https://stackoverflow.com/questions/15014264/filter-by-active-directory-email-address]
                //Referred[https://docs.microsoft.com/en-us/windows/win32/ad/searching-for-user-dn-by-using-an-email-address-or-mail-alias#searching-for-a-user-by-using-an-e-mail-address-without-updating-the-ad-index]
                strFilter = String.Format("(sAMAccountName={0})", EscapeLdapFilterValue(userNameFilter));
            }

            // The search base puts the DC component before orgUnit and binds with Secure
            // authentication using the given account; GetListOfUsersFromAD builds the same base.
            de = new DirectoryEntry("LDAP://" + serverName + "/DC=" + domain + "," + orgUnit, username, password, AuthenticationTypes.Secure);
            ds = new DirectorySearcher(de);
            ds.Filter = strFilter;
            ds.SearchScope = System.DirectoryServices.SearchScope.Subtree;
            // FindAll returns every match under the base; the collection is a disposable object
            // and is released further down.
            src = ds.FindAll();
            UserModel user = null;
            string domainValue = string.Empty;
            if (src != null)
            {
                DirectoryEntry deResult = null;
                // Each earlier entry is disposed as the loop advances, so only the last search
                // result survives; when several accounts match, the last one returned is the one
                // mapped.
                foreach (SearchResult sr in src)
                {
                    deResult?.Dispose();
                    deResult = sr.GetDirectoryEntry();
                }

                if (deResult != null)
                {
                    user = new UserModel();

                    domainValue = deResult.Path.ToString().Split(new[] { ",DC=" }, StringSplitOptions.None)[1];
                    // Every attribute falls back to an empty string when absent, so a found entry
                    // never yields null strings.
                    user.Email = deResult.Properties["mail"].Value != null ? deResult.Properties["mail"].Value.ToString() : string.Empty;


                    user.UserName = deResult.Properties["sAMAccountName"].Value != null ? deResult.Properties["sAMAccountName"].Value.ToString() : string.Empty;
                    user.UserName = !string.IsNullOrEmpty(domainValue) ? domainValue + @"\" + user.UserName : user.UserName;


                    user.FirstName = deResult.Properties["givenName"].Value != null ? deResult.Properties["givenName"].Value.ToString() : string.Empty;
                    user.LastName = deResult.Properties["sn"].Value != null ? deResult.Properties["sn"].Value.ToString() : string.Empty;
                    user.DisplayName = deResult.Properties["displayName"].Value != null ? deResult.Properties["displayName"].Value.ToString() : string.Empty;
                    user.Designation = deResult.Properties["title"].Value != null ? deResult.Properties["title"].Value.ToString() : string.Empty;
                    user.Department = deResult.Properties["department"].Value != null ? deResult.Properties["department"].Value.ToString() : string.Empty;
                    deResult.Dispose();
                }
                src.Dispose();
            }
            ds.Dispose();
            de.Dispose();
            // When no entry was found, domainValue stays empty, fails this comparison and the
            // result stays null anyway; the comparison ignores case, so "CORP" matches "corp".
            if (!string.IsNullOrEmpty(userDomain) && !domainValue.Equals(userDomain, StringComparison.InvariantCultureIgnoreCase))
            {
                logger.LogDebug($"User Domain is not present", null);
                user = null;
            }
            logger.LogDebug($"Exiting", null);
            return user;
        }
        #endregion  // UDT

        /// <summary>
        /// Replaces each character with meaning inside an LDAP filter value by a backslash and two
        /// hex digits, so caller input is matched literally: "a*(b" becomes "a\2a\28b". Null or
        /// empty input comes back unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            var escaped = new System.Text.StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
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

        /// <summary>
        /// Builds a JSON array with one object per user, where the ad field carries the email.
        /// </summary>
        private string GetAuditUserlValues(List<User> usersInDB)
        {
            var userNames = usersInDB.Select(user => new { userName = user.UserName, ad = user.Email, displayName = user.DisplayName });
            return JsonConvert.SerializeObject(userNames);
        }

        /// <summary>
        /// Joins member user names with commas, e.g. "ann,bob"; a group whose Users is null gives
        /// an empty string.
        /// </summary>
        private string GetAuditGroupValue(Group input)
        {
            if (input.Users != null)
            {
                List<User> users = input.Users.ToList();
                
                return string.Join(",", users.Select(u => u.UserName));
            }
            else
            {
                return string.Empty;
            }
        }


        #region UDT
        /// <summary>
        /// Searches for people whose ambiguous name, mail, given name or surname starts with the
        /// term, then keeps only those whose account name or email contains it; returns an empty
        /// list when nothing passes.
        /// </summary>
        private List<UserModelLdap> GetListOfUsersFromAD(string userName, string serverName, string domain, string orgUnit, string username, string password)
        {
            logger.LogDebug($"Entering", null);

            DirectoryEntry de = null;
            DirectorySearcher ds = null;
            SearchResultCollection src = null;

            var userList = new List<UserModelLdap>();
            // The trailing * is added after escaping, so it makes a prefix search while any *
            // typed by the caller stays a literal character.
            String strFilter = String.Format("(&(objectCategory=person)(objectClass=user)(|(anr={0}*)(mail={0}*)(givenName={0}*)(sn={0}*)))", EscapeLdapFilterValue(userName));
            de = new DirectoryEntry("LDAP://" + serverName + "/DC=" + domain + "," + orgUnit, username, password, AuthenticationTypes.Secure);
            ds = new DirectorySearcher(de);
            ds.Filter = strFilter;
            ds.SearchScope = System.DirectoryServices.SearchScope.Subtree;
            src = ds.FindAll();
            if (src != null)
            {
                foreach (SearchResult sr in src)
                {
                    DirectoryEntry deResult = sr.GetDirectoryEntry();
                    UserModelLdap user = new UserModelLdap();
                    // Unlike GetUserDetails, the account name here carries no domain prefix.
                    user.UserName = deResult.Properties["sAMAccountName"].Value != null ? deResult.Properties["sAMAccountName"].Value.ToString() : string.Empty;
                    user.Email = deResult.Properties["mail"].Value != null ? deResult.Properties["mail"].Value.ToString() : string.Empty;
                    user.FirstName = deResult.Properties["givenName"].Value != null ? deResult.Properties["givenName"].Value.ToString() : string.Empty;
                    user.LastName = deResult.Properties["sn"].Value != null ? deResult.Properties["sn"].Value.ToString() : string.Empty;
                    user.DisplayName = deResult.Properties["displayName"].Value != null ? deResult.Properties["displayName"].Value.ToString() : string.Empty;
                    // Case-insensitive containment via ToUpper: for "ann", account "ANNA.K"
                    // passes, while an entry found only because its surname starts with "ann" is
                    // dropped unless its account name or email also contains "ann".
                    if (user.UserName.ToUpper().Contains(userName.ToUpper()) || user.Email.ToUpper().Contains(userName.ToUpper()))
                        userList.Add(user);
                    // Each entry is disposed within its own iteration, after its attributes are
                    // copied.
                    deResult.Dispose();
                }
                src.Dispose();
            }
            ds.Dispose();
            de.Dispose();
            logger.LogDebug($"Exiting", null);
            return userList;
        }
        #endregion  // UDT

        private string GetAuditGroupValuesForDelete(List<Guid> groupIdList)
        {
            var groupData = groupIdList.Select(group => new { groupId = group });
            return JsonConvert.SerializeObject(groupData);
        }


        private string GetAuditUserValues(User user_Dal)
        {
            var input = new
            {
                firstName = user_Dal.FirstName,
                lastName = user_Dal.LastName,
                displayName = user_Dal.DisplayName,
                department = user_Dal.Department,
                designation = user_Dal.Designation,
                email = user_Dal.Email,
                suffix = user_Dal.Suffix,
                prefix = user_Dal.Prefix,
                userName = user_Dal.UserName
            };
            return JsonConvert.SerializeObject(input);
        }

        #region Authorization



        /// <summary>
        /// Passes every argument to the authorization repository and wraps the answer: true sets
        /// Success, false sets Unauthorized and adds an UNAUTHORIZED_ACCESS error; Result always
        /// holds the raw boolean.
        /// </summary>
        public ServiceResponse<bool> CheckPermissionOnParameter(string UserName, Guid? UserId, Guid? TeamspaceId, Guid? TenantId, int solutionAuthLevel, string ParamValue, string permissionToCheck)
        {
            logger.LogDebug($"Entering", null);

            var serviceResponse = new ServiceResponse<bool>();
            bool result = authorizationRepository.CheckPermissionOnParameter(
                    UserName, UserId, TeamspaceId, TenantId, solutionAuthLevel, ParamValue, permissionToCheck);
            serviceResponse.Result = result;
            if (result)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.Unauthorized;
                serviceResponse.AddError("UNAUTHORIZED_ACCESS", "User : {0} does not have access to this app");
            }

            logger.LogDebug($"Exiting", null);
            return serviceResponse;
        }

        /// <summary>
        /// Queries role permissions on the single teamspace id for the logged-in user taken from
        /// finxContext, and treats any returned row as membership; LoggedInUserId.Value throws when
        /// that id is null.
        /// </summary>
        public async Task<bool> IsValidTeamspaceUser(Guid userId, Guid ssIdOfTeamspace)
        {
            List<GetUserRoleMaskDetails> permissionResult = await userRepository.GetUserRolePermissions(new List<Guid>() { ssIdOfTeamspace }, finxContext.LoggedInUserId.Value);
            return permissionResult != null && permissionResult.Count > 0;
        }

        #endregion


    }
}
