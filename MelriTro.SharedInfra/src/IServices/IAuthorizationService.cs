/*
 * Declares permission operations on data items and users, a permission check, and the issuing of
 * service tokens.
 */
#region
using MelriTro.DAL.Entities.UG;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
#endregion

namespace MelriTro.SharedInfra.IServices {
    public  interface IAuthorizationService
    {
        /// <summary>
        /// There are two UpdateDataItemPermission overloads. This one is synchronous, takes the
        /// user list first and returns a plain bool.
        /// </summary>
        bool UpdateDataItemPermission(List<Guid> userlist, Guid dataitemId, long mask, int permissionUpdate);

        /// <summary>
        /// In the async overload UserId defaults to null, ExecuteSaveChanges defaults to true and
        /// originatorName is optional.
        /// </summary>
        Task<ServiceResponse<bool>> UpdateDataItemPermission(Guid dataitemId, long mask, int permissionUpdate, List<Guid> UserId = null, bool ExecuteSaveChanges = true, string originatorName = null);

        Task<List<long>> GetPermissionMasksOfDataItemByUser(Guid TenantId, Guid TeamspaceId, Guid UserId, Guid libraryid, Guid DataItemId);

        /// <summary>
        /// ExpiryTicks is passed as a string, not as a number, and the token comes back as a plain
        /// string.
        /// </summary>
        string GetServiceToken(Guid ServiceId, string Username, string MachineName, string ServiceName, string ExpiryTicks, Identifiers identifiers);

        bool CheckPermission(string Username, Guid TenantId, Guid TeamspaceId, Guid UserId, int AuthorizationToCheck);
    }
}
