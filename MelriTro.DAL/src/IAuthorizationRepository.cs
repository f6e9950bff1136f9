/*
 * Contract for authorization lookups, not built on IRepository. It covers permission checks at
 * several scopes, mapping between user names and ids, Windows authentication checks, identity
 * configuration, signing keys, identifiers and data model validators.
 */
using MelriTro.DAL.Entities;
using System;
using System.Collections.Generic;
using MelriTro.DAL;
using MelriTro.DAL.Entities.UG;
using MelriTro.DAL.Entities.FR;

namespace MelriTro.DAL  {
    public interface IAuthorizationRepository {
        bool CheckPermission(string UserName, Guid? UserId, Guid? TeamspaceId, Guid? TenantId, string permissionToCheck, int scope);
        bool CheckPermissionOnParameter(string UserName, Guid? UserId, Guid? TeamspaceId, Guid? TenantId, int solutionAuthLevel, string ParamValue, string permissionToCheck);
        string GetUserNameFromUserId(Guid? UserId, Guid? TenantId);
        bool CheckCreatedByOnItem(string UserName, Guid? UserId, Guid? TeamspaceId, Guid? TenantId, Guid? ItemId);
        User GetUserIdFromUserName(string username);
        bool CheckWindowsUserPermission(string UserName);
        List<UserPermissionMaskDetails> GetUserPermission(Guid userId);
        List<IdentityConfiguration> GetIdentityConfig();
        /// <summary>
        /// Takes only a key name, while SigningKeys rows are keyed by tenant and name together.
        /// </summary>
        SigningKeys GetSigningKey(string Key );
        bool isWindowsAuth(string HostName);
        Identifiers GetRandomIdentifier();
        string GetPrivateKeyById(Guid IdentifierId);
        List<Identifiers> GetAllIdentifiers();
        List<DataModelValidation> GetDataModelValidator();
    }
}
