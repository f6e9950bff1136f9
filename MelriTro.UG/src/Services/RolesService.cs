/*
 * Answers role queries for the current tenant and teamspace, returning each result wrapped in a
 * ServiceResponse that carries a status. Role listing and role-name lookup read the roles
 * repository directly. The users-by-role methods first resolve an active resource, either a
 * library or a script file, then ask the roles repository for users holding the named role on that
 * resource's SSID. Tenant and teamspace ids come from the shared FinxContext, except one library
 * lookup that takes the teamspace as an argument. Repository rows become models through
 * UGMap.mapper. A missing resource yields a Failed status with an error entry, not an exception.
 */
using Microsoft.Extensions.Logging;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using System;
using MelriTro.DAL.Entities;
using System.Collections.Generic;

namespace MelriTro.UG.Services
{
    public class RolesService : IRolesService
    {
        private readonly ILogger<RolesService> logger;
        private readonly IRolesRepository rolesRepository = null;
        /// <summary>
        /// Supplies the TenantId and TeamspaceId that scope every query here except GetAllRoles and
        /// ValidateRole.
        /// </summary>
        private readonly FinxContext finxContext = null;
        private ILibraryRepository libraryRepository = null;
        private IFileInfoScriptRepository fileInfoScriptRepository = null;
        public RolesService(IRolesRepository rolesRepository, FinxContext finxContext, ILogger<RolesService> logger, ILibraryRepository libraryRepository, IFileInfoScriptRepository fileInfoScriptRepository)
        {
            this.rolesRepository = rolesRepository;
            this.finxContext = finxContext;
            this.logger = logger;
            this.libraryRepository = libraryRepository;
            this.fileInfoScriptRepository = fileInfoScriptRepository;
        }

        public async Task<ServiceResponse<List<RoleModel>>> GetAllRoles()
        {
            logger.LogDebug($"Role Service layer Get Method started");
            var serviceResponse = new ServiceResponse<List<RoleModel>>();
            // The Select is composed onto the repository query before ToListAsync, so the
            // projection runs as part of the database query. An empty roles table yields an empty
            // list with Success.
            var Response = rolesRepository.Get(x => true).Select(x => new RoleModel
            {
                RoleCodeName = x.RoleCodeName,
                RoleDescription = x.Description,
                RoleId = x.RoleID,
                RoleName = x.RoleName
            });
            serviceResponse.Result = await Response.ToListAsync();
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug($"Role Service layer Get Method completed");
            return serviceResponse;
        }

        public async Task<ServiceResponse<string>> ValidateRole(string RoleDesc)
        {
            logger.LogDebug($"Role Service layer Get Method started");
            var serviceResponse = new ServiceResponse<string>();
            // Matches on Description but returns RoleName. When no row matches, the status is
            // Failed, no error is added and Result keeps its default.
            var Response = await rolesRepository.GetSingle(x => x.Description == RoleDesc);
            if (Response != null)
            {
                serviceResponse.Result = Response.RoleName;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            else
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
            logger.LogDebug($"Role Service layer Get Method completed");
            return serviceResponse;
        }

        public async Task<ServiceResponse<List<UsersForRoleModel>>> GetUsersForRoles(string roleName)
        {
            logger.LogDebug($"User Service layer Get User(s) of given role");
            var serviceResponse = new ServiceResponse<List<UsersForRoleModel>>();
            // Both context ids are read through .Value, so an unset tenant or teamspace throws
            // here before the repository is reached.
            var users = await rolesRepository.GetUsersForRoles(roleName,finxContext.TeamspaceId.Value,finxContext.TenantId.Value);
			var returnUsers = UGMap.mapper.Map<List<DAL.UsersForRole>, List<UsersForRoleModel>>(users);
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = returnUsers;
            logger.LogDebug($"User Service layer Get Roles User User Method completed");
            return serviceResponse;
        }

        public async Task<ServiceResponse<List<UsersForRoleModel>>> GetUserbyRolesOnLibrary(string name, Guid id)
        {
            logger.LogDebug($"User Service layer Get User(s) of given role");
            var serviceResponse = new ServiceResponse<List<UsersForRoleModel>>();
            // A library counts as found only if its id, tenant, teamspace and active state all
            // match. An inactive library, or one in another tenant or teamspace, gives null just
            // like a missing id.
            var library = await libraryRepository.Get(x => x.id == id && x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.State == (byte)LOAState.Active).FirstOrDefaultAsync();
            if (library != null)
            {
                // Users are looked up by the library's SSID, not by the id the caller passed. This
                // repository call is synchronous.
                var users = rolesRepository.GetUserbyRolesOnResource(name, library.SSID);
                var returnUsers = UGMap.mapper.Map<List<DAL.UsersForRole>, List<UsersForRoleModel>>(users);
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = returnUsers;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                // Result stays unset on this path, so callers must check ResponseStatus before
                // reading it.
                serviceResponse.AddError("Library_NOT_FOUND", "Library_Not_Found");
            }
            logger.LogDebug($"User Service layer Get Roles User User Method completed");
            return serviceResponse;
        }
        /// <summary>
        /// Follows the same resolve-then-query pattern as the library lookup, but the resource is a
        /// script file.
        /// </summary>
        public async Task<ServiceResponse<List<UsersForRoleModel>>> GetUserbyRolesOnSolution(string name, Guid StoreId, Guid SolutionId)
        {
            logger.LogDebug($"User Service layer Get User(s) of given role");
            var serviceResponse = new ServiceResponse<List<UsersForRoleModel>>();
            // SolutionId is matched against ScriptId, and StoreId must match too. A script file
            // with the right ScriptId in another store is not found. The active state is cast to
            // int here, where the library filter casts it to byte.
            var scriptFile = await fileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == StoreId && x.ScriptId == SolutionId && x.State == (int)LOAState.Active).FirstOrDefaultAsync();
            if (scriptFile != null)
            {
                // The script file's SSID is the key for the role lookup, as with libraries.
                var users = rolesRepository.GetUserbyRolesOnResource(name, scriptFile.SSID);
                var returnUsers = UGMap.mapper.Map<List<DAL.UsersForRole>, List<UsersForRoleModel>>(users);
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = returnUsers;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.AddError("ScriptFile_NOT_FOUND", "Solution with Given id doesnot exist");
            }
            logger.LogDebug($"User Service layer Get Roles User User Method completed");
            return serviceResponse;
        }

        /// <summary>
        /// Identical to GetUserbyRolesOnLibrary except that the teamspace comes from teamSpaceId,
        /// which allows looking into a teamspace other than the context's. The tenant is still
        /// taken from the context.
        /// </summary>
        public async Task<ServiceResponse<List<UsersForRoleModel>>> GetUserbyRolesOnLibraryForSpecificTeamspace(string name, Guid id,Guid teamSpaceId)
        {
            logger.LogDebug($"User Service layer Get User(s) of given role");
            var serviceResponse = new ServiceResponse<List<UsersForRoleModel>>();
            // Only the teamspace filter differs from the context-scoped version. Tenant and active
            // state are still required.
            var library = await libraryRepository.Get(x => x.id == id && x.TenantId == finxContext.TenantId && x.TeamspaceId == teamSpaceId && x.State == (byte)LOAState.Active).FirstOrDefaultAsync();
            if (library != null)
            {
                var users = rolesRepository.GetUserbyRolesOnResource(name, library.SSID);
                var returnUsers = UGMap.mapper.Map<List<DAL.UsersForRole>, List<UsersForRoleModel>>(users);
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = returnUsers;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.AddError("Library_NOT_FOUND", "Library_Not_Found");
            }
            logger.LogDebug($"User Service layer Get Roles User User Method completed");
            return serviceResponse;
        }
    }
}
