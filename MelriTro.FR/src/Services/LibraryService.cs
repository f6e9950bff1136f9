/*
 * Serves the libraries of a tenant and teamspace through ILibraryRepository, mapping FrLibrary
 * rows to models with FRMap.mapper and wrapping each result in a ServiceResponse whose status
 * carries success, conflict or not found. Many lookups use InTeamspace, which filters by tenant,
 * teamspace and active state; the access-checked lists also pass the user's id and a View or
 * Create right. Permission changes rewrite GroupRoleMap rows on the library's SSID and ChildSSID.
 * Deletion marks rows through the repository and then logs each one with
 * deletedMarkedObjectsService.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.Auth;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.UG;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using State = MelriTro.DAL.Entities.Constants.State;

namespace MelriTro.FR.Services
{
    /// <summary>
    /// Libraries of the caller's teamspace: listing, create/update/delete and group permissions.
    /// Only active libraries (state 0) are found.
    /// </summary>
    public class LibraryService : ILibraryService
    {
        private readonly ILibraryRepository libraryRepository;
        /// <summary>
        /// GroupRoleMap rows tie a group to a role on an SSID; UpdateLibraryPermissionAsync deletes
        /// and adds them.
        /// </summary>
        private readonly IGroupRoleMapRepository groupRoleMapRepository;
        private readonly IRolesRepository rolesRepository;
        /// <summary>
        /// Logs each library after MarkForDeletion has marked it.
        /// </summary>
        private readonly IDeletedMarkedObjectsService deletedMarkedObjectsService;
        private readonly FinxContext finxContext;
        private readonly ILogger<LibraryService> Logger;

        public LibraryService(ILibraryRepository libraryRepository, IGroupRoleMapRepository groupRoleMapRepository, IRolesRepository rolesRepository,
            IDeletedMarkedObjectsService deletedMarkedObjectsService, FinxContext finxContext, ILogger<LibraryService> Logger)
        {
            this.libraryRepository = libraryRepository;
            this.groupRoleMapRepository = groupRoleMapRepository;
            this.rolesRepository = rolesRepository;
            this.deletedMarkedObjectsService = deletedMarkedObjectsService;
            this.finxContext = finxContext;
            this.Logger = Logger;
        }

        /// <summary>
        /// Libraries the user may view.
        /// </summary>
        public ServiceResponse<IQueryable<NewLibrary>> GetLibraries(FinxContext finxContext)
        {
            // LoggedInUserId.Value throws InvalidOperationException when the context has no user
            // id.
            return Libraries(libraryRepository.GetByAccess(InTeamspace(finxContext), finxContext.LoggedInUserId.Value, (long)EnumAuthorization.View));
        }

        /// <summary>
        /// Libraries the user may create items in.
        /// </summary>
        public ServiceResponse<IQueryable<NewLibrary>> GetLibrariesForSubmit(FinxContext finxContext)
        {
            // Same query as GetLibraries, with the Create right in place of View.
            return Libraries(libraryRepository.GetByAccess(InTeamspace(finxContext), finxContext.LoggedInUserId.Value, (long)EnumAuthorization.Create));
        }

        public ServiceResponse<LibraryWithPropertyDetails> GetLibraryByID(FinxContext finxContext, Guid id)
        {
            // The id is matched only after InTeamspace, so an inactive library or one from another
            // teamspace comes back as not found.
            var library = libraryRepository.Get(InTeamspace(finxContext)).FirstOrDefault(x => x.id == id);
            // The mapping runs before the null check, so on a miss the status is switched to
            // NotFound below.
            var response = new ServiceResponse<LibraryWithPropertyDetails> { ResponseStatus = ResponseStatus.Success, Result = FRMap.mapper.Map<FrLibrary, LibraryWithPropertyDetails>(library) };
            if (library == null)
                response.AddError("Library_NOT_FOUND", $"Library {id} does not exists").ResponseStatus = ResponseStatus.NotFound;
            return response;
        }

        /// <summary>
        /// Creates the library (CreateLibrary procedure) unless an active one of that name exists
        /// in the teamspace.
        /// </summary>
        public async Task<ServiceResponse<NewLibrary>> SaveLibraryAsync(NewLibrary library)
        {
            var response = new ServiceResponse<NewLibrary>();
            // IfExists counts active rows with the same tenant, teamspace and name, and any count
            // above zero gives Conflict; an inactive library of that name does not block creation.
            if (await libraryRepository.IfExists(x => x.TenantId == library.TenantId && x.TeamspaceId == library.TeamspaceId && x.Name == library.Name && x.State == (byte)State.Active) > 0)
            {
                response.AddError("Library_ALREADY_EXISTS", $"Library {library.Name} already exists").ResponseStatus = ResponseStatus.Conflict;
                return response;
            }
            // The row returned by the repository, not the input, is mapped back into Result.
            var saved = await libraryRepository.SaveLibraryAsync(FRMap.mapper.Map<NewLibrary, FrLibrary>(library));
            response.Result = FRMap.mapper.Map<FrLibrary, NewLibrary>(saved);
            response.ResponseStatus = ResponseStatus.Created;
            return response;
        }

        /// <summary>
        /// Changes name, description, versioning and workflow type.
        /// </summary>
        public async Task<ServiceResponse<NewLibrary>> UpdateLibraryAsync(NewLibrary library)
        {
            var response = new ServiceResponse<NewLibrary>();
            // Only an active row that matches id, tenant and teamspace is updated; anything else
            // gives NotFound.
            var stored = await libraryRepository.GetSingle(x => x.id == library.id && x.TenantId == library.TenantId && x.TeamspaceId == library.TeamspaceId && x.State == (byte)State.Active);
            if (stored == null)
            {
                response.AddError("Library_NOT_FOUND", $"Library {library.id} does not exists").ResponseStatus = ResponseStatus.NotFound;
                return response;
            }
            // Only these six columns change; State, Type and the other columns keep their stored
            // values.
            stored.Name = library.Name;
            stored.Description = library.Description;
            stored.Versioning = library.Versioning;
            stored.WorkflowType = (byte)library.workFlowType;
            stored.ModifiedBy = library.ModifiedBy;
            // The time is set here in UTC, not taken from the input.
            stored.ModifiedDate = DateTime.UtcNow;
            libraryRepository.Update(stored);
            // Update alone only stages the change; this save writes it.
            await libraryRepository.SaveChangesAsync();
            response.Result = FRMap.mapper.Map<FrLibrary, NewLibrary>(stored);
            response.ResponseStatus = ResponseStatus.Success;
            return response;
        }

        public async Task<ServiceResponse<List<PermissionModel>>> GetLibraryPermissionsAsync(FinxContext finxContext, Guid StoreId)
        {
            // A null library makes Permissions answer NotFound.
            var library = libraryRepository.Get(InTeamspace(finxContext)).FirstOrDefault(x => x.id == StoreId);
            return await Permissions(library);
        }

        /// <summary>
        /// Replaces the group-role mappings of the library (mode "Library") and of its solutions
        /// (mode "Solution") that GetLibraryPermissions reads (all but Viewer on the library, all
        /// but Owner on its solutions) with the given ones.
        /// </summary>
        public async Task<ServiceResponse<List<PermissionModel>>> UpdateLibraryPermissionAsync(FinxContext finxContext, Guid id, List<PermissionModel> libPermission)
        {
            // When the library is not found, nothing changes and the final Permissions call
            // returns NotFound.
            var library = libraryRepository.Get(InTeamspace(finxContext)).FirstOrDefault(x => x.id == id);
            if (library != null)
            {
                // Each lookup must find its role, because RoleID is read straight off the result.
                Guid viewer = (await rolesRepository.GetSingle(x => x.RoleCodeName == "Viewer")).RoleID, owner = (await rolesRepository.GetSingle(x => x.RoleCodeName == "Owner")).RoleID;
                // Deletes the library-level mappings (SSID) except Viewer and the solution-level
                // mappings (ChildSSID) except Owner. For example, a group holding any other role
                // on SSID is removed, while a group holding Viewer on SSID stays.
                groupRoleMapRepository.DeleteGroupRoleMappingBySSID(await groupRoleMapRepository.Get(x => (x.SSID == library.SSID && x.RoleID != viewer) || (x.SSID == library.ChildSSID && x.RoleID != owner)).ToListAsync());
                // Entries whose Group is null are skipped; an empty list adds nothing.
                foreach (var item in libPermission.Where(x => x.Group != null))
                {
                    var role = await rolesRepository.GetSingle(x => x.RoleCodeName == item.RoleCodeName);
                    // new Guid throws FormatException on a malformed GroupId. PermissionMode
                    // "Solution" targets ChildSSID, and any other mode targets SSID.
                    foreach (var group in item.Group)
                        groupRoleMapRepository.Add(new GroupRoleMap { GroupID = new Guid(group.GroupId), RoleID = role.RoleID, SSID = item.PermissionMode == "Solution" ? library.ChildSSID : library.SSID });
                }
                await groupRoleMapRepository.SaveChangesAsync();
            }
            // Re-reads the permissions after the change, so the response shows the stored state.
            return await Permissions(library);
        }

        /// <summary>
        /// Marks one library for deletion.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeleteLibraryAsync(Library library)
        {
            // The teamspace is matched against library.RefId2; the row must also be active and
            // belong to that tenant.
            var exists = await libraryRepository.IfExists(x => x.id == library.id && x.TenantId == library.TenantId && x.TeamspaceId == library.RefId2 && x.State == (byte)State.Active) > 0;
            // A single library skips the ValidateDeleteItem check that DeleteLibraries runs.
            if (exists)
                return await MarkForDeletion(new[] { library.id });
            var response = new ServiceResponse<bool>();
            response.AddError("Library_NOT_FOUND", $"Library {library.id} does not exists").ResponseStatus = ResponseStatus.NotFound;
            return response;
        }

        /// <summary>
        /// Active libraries of the given type, as Library objects (the data dictionary's submit reads them so).
        /// </summary>
        public ServiceResponse<List<object>> GetLibraryByType(FinxContext finxContext, LibraryType type)
        {
            // InTeamspace keeps only active rows, and the enum is compared as a byte.
            var libraries = libraryRepository.Get(InTeamspace(finxContext)).Where(x => x.Type == (byte)type).ToList();
            return new ServiceResponse<List<object>> { ResponseStatus = ResponseStatus.Success, Result = FRMap.mapper.Map<List<FrLibrary>, List<Library>>(libraries).Cast<object>().ToList() };
        }

        public ServiceResponse<IQueryable<LibrariesWithSolutionsCountModel>> GetlibrariesWithSolutionCount(FinxContext finxContext)
        {
            // ToList runs the query, and the mapping then runs in memory; a null Type becomes
            // LibraryType value 0.
            var libraries = libraryRepository.GetLibraryWithSolutionCount(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId).ToList()
                .Select(x => new LibrariesWithSolutionsCountModel { Id = x.Id, Name = x.Name, Type = (LibraryType)(x.Type ?? 0), SolutionsCount = x.SolutionsCount });
            // AsQueryable wraps the in-memory list, so later queries on Result run in memory, not
            // in the database.
            return new ServiceResponse<IQueryable<LibrariesWithSolutionsCountModel>> { ResponseStatus = ResponseStatus.Success, Result = libraries.AsQueryable() };
        }

        public ServiceResponse<IQueryable<NewLibrary>> GetReferenceDataLibraryByName(Guid TenantId, Guid TeamspaceId, string Libraryname)
        {
            // Tenant and teamspace come from the arguments, not from a context; only active
            // ReferenceData libraries with exactly that name match.
            return Libraries(libraryRepository.Get(x => x.TenantId == TenantId && x.TeamspaceId == TeamspaceId && x.Name == Libraryname && x.Type == (byte)LibraryType.ReferenceData && x.State == (byte)State.Active));
        }

        public async Task<ServiceResponse<bool>> ValidateDeleteItemAsync(Guid[] libraryIds)
        {
            // The ids are joined with commas, so two ids become "id1,id2", and passed with the
            // Library item level. The repository's bool becomes Result, while the status is
            // Success either way.
            return new ServiceResponse<bool> { ResponseStatus = ResponseStatus.Success, Result = await libraryRepository.ValidateDeleteItem(string.Join(",", libraryIds), (int)ItemLevel.Library) };
        }

        /// <summary>
        /// Marks the libraries for deletion when the delete check allows it.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeleteLibraries(Guid[] libraryIds)
        {
            var validation = await ValidateDeleteItemAsync(libraryIds);
            if (validation.Result)
                return await MarkForDeletion(libraryIds);
            // When the check fails, the same response gets DELETE_FAILED and DeleteDataFailed, and
            // Result stays false.
            validation.AddError("DELETE_FAILED", "DELETE_FAILED").ResponseStatus = ResponseStatus.DeleteDataFailed;
            return validation;
        }

        /// <summary>
        /// Marks and saves first, then reads the rows back by id alone to log each name, then saves
        /// again after the logging loop.
        /// </summary>
        private async Task<ServiceResponse<bool>> MarkForDeletion(Guid[] libraryIds)
        {
            await libraryRepository.MarkForDeletion(libraryIds.ToList());
            await libraryRepository.SaveChangesAsync();
            foreach (var library in libraryRepository.Get(x => libraryIds.Contains(x.id)).ToList())
                deletedMarkedObjectsService.LogDeletedMarkedObject(library.id, ItemLevel.Library, library.Name);
            await libraryRepository.SaveChangesAsync();
            return new ServiceResponse<bool> { ResponseStatus = ResponseStatus.Success, Result = true };
        }

        /// <summary>
        /// Shared by both permission methods: NotFound for a null library, otherwise the
        /// repository's permission groups mapped to PermissionModel.
        /// </summary>
        private async Task<ServiceResponse<List<PermissionModel>>> Permissions(FrLibrary library)
        {
            var response = new ServiceResponse<List<PermissionModel>> { ResponseStatus = ResponseStatus.Success };
            if (library == null)
                response.AddError("Library_NOT_FOUND", "Library does not exists").ResponseStatus = ResponseStatus.NotFound;
            else
                response.Result = FRMap.mapper.Map<List<PermissionGrouping>, List<PermissionModel>>(await libraryRepository.GetLibraryPermissions(library));
            return response;
        }

        private static ServiceResponse<IQueryable<NewLibrary>> Libraries(IQueryable<FrLibrary> libraries)
        {
            // ToList runs the query before mapping, so the returned queryable is an in-memory
            // list.
            return new ServiceResponse<IQueryable<NewLibrary>> { ResponseStatus = ResponseStatus.Success, Result = FRMap.mapper.Map<List<FrLibrary>, List<NewLibrary>>(libraries.ToList()).AsQueryable() };
        }

        private static Expression<Func<FrLibrary, bool>> InTeamspace(FinxContext finxContext)
        {
            // The expression captures finxContext, so its tenant and teamspace are read when the
            // query runs.
            return x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.State == (byte)State.Active;
        }
    }
}
