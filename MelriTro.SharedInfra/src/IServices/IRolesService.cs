/*
 * Declares role lookups: list all roles, validate a role description, and list users holding a
 * named role. That list can be global or scoped to a library, a solution within a store, or a
 * library within a teamspace.
 */
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
using System;
using System.Collections.Generic;

namespace MelriTro.SharedInfra.IServices
{
    public interface IRolesService
    {
        Task<ServiceResponse<List<RoleModel>>> GetAllRoles();

        Task<ServiceResponse<string>> ValidateRole(string RoleDesc);
        Task<ServiceResponse<List<UsersForRoleModel>>> GetUsersForRoles(String roleName);

        Task<ServiceResponse<List<UsersForRoleModel>>> GetUserbyRolesOnLibrary(String name, Guid id);

        Task<ServiceResponse<List<UsersForRoleModel>>> GetUserbyRolesOnSolution(String name, Guid storeId, Guid SolutionId);

        Task<ServiceResponse<List<UsersForRoleModel>>> GetUserbyRolesOnLibraryForSpecificTeamspace(String name, Guid storeId, Guid teamSpaceId);


    }
}
