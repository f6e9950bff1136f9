/*
 * Wraps authorization and identity lookups against FinxDbContext. Each method opens its own
 * context, runs one query or stored procedure, and disposes the context before returning. Results
 * are materialized with ToList, FirstOrDefault or Count inside the using block, so callers get
 * detached data and no state is shared between calls. The two permission checks hand the decision
 * to stored procedures and read the answer back from a bit output parameter. The remaining methods
 * are direct table reads over users, permission masks, data files, identity configuration, signing
 * keys, hosts, identifiers and validation rules.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;


namespace MelriTro.DAL
{
    public class AuthorizationRepository : IAuthorizationRepository
    {
        public AuthorizationRepository()
        {

        }
        /// <summary>
        ///   To CheckUser  Permission
        /// </summary>
        public bool CheckPermission(string UserName, Guid? UserId, Guid? TeamspaceId, Guid? TenantId, string permissionToCheck, int scope)
        {
            // A null teamspace is sent as Guid.Empty, while a null UserId or TenantId is sent as
            // DBNull, so the procedure sees different inputs for these missing values.
            TeamspaceId = TeamspaceId == null ? Guid.Empty : TeamspaceId;
            scope = scope == -1 ? -1 : scope;
            // The output bit is built separately because its Value is only filled in after
            // ExecuteSqlCommand returns.
            SqlParameter outParameter = new SqlParameter();
            outParameter.ParameterName = "@Outputbit";
            outParameter.Direction = ParameterDirection.Output;
            outParameter.SqlDbType = SqlDbType.Bit;


            using (FinxDbContext context = new FinxDbContext())
            {
                // The values are bound by name but listed in the procedure's positional order, so
                // any change to GetUserPermission's signature must be matched here.
                context.Database.ExecuteSqlCommand("exec GetUserPermission @UserName,@UserID,@TeamSpaceID,@TenantID,@InputPermission,@ScopeInput,@Outputbit OUT",
                      new SqlParameter("@UserName", UserName), new SqlParameter("@UserID", (object)UserId ?? DBNull.Value), new SqlParameter("@TeamSpaceID", TeamspaceId), new SqlParameter("@TenantID", (object)TenantId ?? DBNull.Value), new SqlParameter("@InputPermission", permissionToCheck), new SqlParameter("@ScopeInput", scope), outParameter);
            }

            // The procedure must set @Outputbit, because a NULL comes back as DBNull and the cast
            // to bool would throw.
            return (bool)outParameter.Value;
        }

        /// <summary>
        /// Decides whether the user have permission on particular solution parameter.
        /// </summary>
        public bool CheckPermissionOnParameter(string UserName, Guid? UserId, Guid? TeamspaceId, Guid? TenantId, int solutionAuthLevel, string ParamValue, string permissionToCheck)
        {
            TeamspaceId = TeamspaceId == null ? Guid.Empty : TeamspaceId;
            SqlParameter outParameter = new SqlParameter();
            outParameter.ParameterName = "@Outputbit";
            outParameter.Direction = ParameterDirection.Output;
            outParameter.SqlDbType = SqlDbType.Bit;

            using (FinxDbContext context = new FinxDbContext())
            {
                // This follows the same pattern as CheckPermission, with solutionAuthLevel and
                // ParamValue inserted before the output bit.
                context.Database.ExecuteSqlCommand("exec CheckPermissionOnParameter @UserName,@UserID,@TeamSpaceID,@TenantID,@InputPermission,@solutionAuthLevel,@ParamValue,@Outputbit OUT",
                      new SqlParameter("@UserName", UserName), new SqlParameter("@UserID", (object)UserId ?? DBNull.Value), new SqlParameter("@TeamSpaceID", TeamspaceId), new SqlParameter("@TenantID", (object)TenantId ?? DBNull.Value), new SqlParameter("@InputPermission", permissionToCheck), new SqlParameter("@solutionAuthLevel", solutionAuthLevel), new SqlParameter("@ParamValue", ParamValue), outParameter);
            }

            return (bool)outParameter.Value;
        }

        /// <summary>
        /// This function returns the username from user ID
        /// </summary>
        public string GetUserNameFromUserId(Guid? UserId, Guid? TenantId)
        {

            using (FinxDbContext context = new FinxDbContext())
            {
                // Both ids must be non-null because .Value on a null Guid? throws
                // InvalidOperationException. The method returns null when no user matches in that
                // tenant.
                return context.User.Where(x => x.TenantId == TenantId.Value && x.UserId == UserId.Value).Select(y => y.UserName).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns User model for given username
        /// </summary>
        public User GetUserIdFromUserName(string username)
        {
            using (FinxDbContext context = new FinxDbContext())
            {
                // No tenant filter is applied, so if several tenants share a user name, whichever
                // row the database returns first is used. The method returns null when there is no
                // match.
                return context.User.Where(x => x.UserName == username).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns user permission details
        /// </summary>
        public List<UserPermissionMaskDetails> GetUserPermission(Guid userId)
        {
            using (FinxDbContext context = new FinxDbContext())
            {
                // The method returns an empty list, not null, when the user has no mask rows.
                return context.UserPermissionMaskDetails.Where(x => x.UserId == userId).ToList();
            }
        }

        /// <summary>
        ///   To CheckCreatedByOnItem Permission
        /// </summary>
        public bool CheckCreatedByOnItem(string UserName, Guid? UserId, Guid? TeamspaceId, Guid? TenantId, Guid? ItemId)
        {
            TeamspaceId = TeamspaceId == null ? Guid.Empty : TeamspaceId;
            using (FinxDbContext context = new FinxDbContext())
            {
                // The check is true only when the latest version of the item in this tenant and
                // teamspace was created by UserId. A null teamspace is compared as Guid.Empty, as
                // above.
                if (context.FR_FileInfo_DataFiles.Where(x => x.TenantId == TenantId && x.TeamspaceId == TeamspaceId && x.DataFileID == ItemId && x.IsLatest == true && x.CreatedBy == UserId).Count() > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        ///   Verifies that a user with the given user name exists
        /// </summary>
        public bool CheckWindowsUserPermission(string UserName)
        {
            using (FinxDbContext context = new FinxDbContext())
            {
                bool UserExists = false;
                // This is an existence test on the user name alone, with no tenant or teamspace
                // filter.
                if (context.User.Where(x => x.UserName == UserName).Count() > 0)
                    UserExists = true;
                return UserExists;
            }
        }

        /// <summary>
        /// get Identity Configuration from table IdentityConfiguration
        /// </summary>
        public List<IdentityConfiguration> GetIdentityConfig()
        {
            using (FinxDbContext context = new FinxDbContext())
            {
                // The whole IdentityConfiguration table is loaded on each call.
                return context.IdentityConfiguration.ToList();
            }
        }

        /// <summary>
        /// get Signing Keys from table SigningKeys
        /// </summary>
        public SigningKeys GetSigningKey(string Key)
        {
            using (FinxDbContext context = new FinxDbContext())
            {
                // FirstOrDefault already yields null when no key name matches, and that null is
                // returned as is.
                var signingKey = context.SigningKeys.Where(x => x.KeyName == Key).FirstOrDefault();
                if (signingKey != null)
                    return signingKey;
                else
                    return null;
            }
        }

        /// <summary>
        /// To check wether hostname is windows type or not
        /// </summary>
        public bool isWindowsAuth(string HostName)
        {
            using (FinxDbContext context = new FinxDbContext())
            {
                var host = context.HostDetails.Where(x => x.HostName == HostName).FirstOrDefault();
                // The method returns true only for a known host whose AuthType is 1. An unknown
                // host name returns false.
                if (host != null && host.AuthType == 1)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Getting a random identifier
        /// </summary>
        public Identifiers GetRandomIdentifier()
        {
            using (FinxDbContext context = new FinxDbContext())
            {
                // Ordering by a fresh Guid for each row shuffles the table so that Take(1) picks
                // one row at random. First throws InvalidOperationException when Identifiers is
                // empty.
                return context.Identifiers.OrderBy(x => Guid.NewGuid()).Take(1).First();
            }
        }

        /// <summary>
        /// Get private key by id
        /// </summary>
        public string GetPrivateKeyById(Guid IdentifierId)
        {
            using (FinxDbContext context = new FinxDbContext())
            {
                // The method returns only the PrivateIdentifier column, or null when no identifier
                // has that id.
                return context.Identifiers.Where(x => x.Id == IdentifierId).Select(x => x.PrivateIdentifier).FirstOrDefault();
            }
        }

        /// <summary>
        /// Get all identifiers
        /// </summary>
        public List<Identifiers> GetAllIdentifiers()
        {
            using (FinxDbContext context = new FinxDbContext())
            {
                return context.Identifiers.ToList();
            }
        }

        /// <summary>
        /// The method returns every DataModelValidation row, with no filter, on each call.
        /// </summary>
        public List<DataModelValidation> GetDataModelValidator()
        {
            using (FinxDbContext context = new FinxDbContext())
            {
                return context.DataModelValidation.ToList();
            }
        }
    }
}
