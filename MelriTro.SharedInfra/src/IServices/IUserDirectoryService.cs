/*
 * Declares LDAP user lookups: a list by name, details by name and email, and a check of given
 * details. Each takes a trailing optional flag that defaults to false.
 */
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.IServices
{
    public interface IUserDirectoryService
    {
        Task<ServiceResponse<UserModelLdap[]>> GetLdapUserList(string userName, bool noSettingsCheck=false);
        Task<ServiceResponse<UserModel>> FetchLdapUserDetails(string userName, string email, bool noSettingsCheck=false);
        Task<ServiceResponse<bool>> CheckLdapUserDetails(UserModelLdap userDetails, bool noSettingCheck=false);
    }
}
