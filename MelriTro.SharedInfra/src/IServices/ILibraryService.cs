using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;



namespace MelriTro.SharedInfra.IServices
{
    /// <summary>
    /// Interface: Library service
    /// </summary>
    public interface ILibraryService
    {
        /// <summary>
        /// Results are returned as IQueryable so callers can compose further filters, paging or
        /// OData options before anything runs.
        /// </summary>
        ServiceResponse<IQueryable<NewLibrary>> GetLibraries(FinxContext finxContext);

        ServiceResponse<IQueryable<NewLibrary>> GetLibrariesForSubmit(FinxContext finxContext);
        /// <summary>
        /// Get library by ID
        /// </summary>
        /// <param name="id">Library ID</param>
        /// <returns>Library details</returns>
        ServiceResponse<LibraryWithPropertyDetails> GetLibraryByID(FinxContext finxContext, Guid id);

        /// <summary>
        /// Save library
        /// </summary>
        /// <param name="library">library details</param>
        /// <returns>Processing</returns>
        Task<ServiceResponse<NewLibrary>> SaveLibraryAsync(NewLibrary library);

        /// <summary>
        /// Update library
        /// </summary>
        /// <param name="library">library details</param>
        /// <returns>Processing</returns>
        Task<ServiceResponse<NewLibrary>> UpdateLibraryAsync(NewLibrary library);

        Task<ServiceResponse<List<PermissionModel>>> GetLibraryPermissionsAsync(FinxContext finxContext, Guid StoreId);

        /// <summary>
        /// The updated permission list is returned, so callers can take the stored result instead
        /// of their own input.
        /// </summary>
        Task<ServiceResponse<List<PermissionModel>>> UpdateLibraryPermissionAsync(FinxContext finxContext, Guid id, List<PermissionModel> libPermission);
        /// <summary>
        /// Function to remove library/form or other composer package
        /// </summary>
        Task<ServiceResponse<bool>> DeleteLibraryAsync(Library library);

        /// <summary>
        /// The result is a list of plain objects, because the element shape depends on the library
        /// type asked for.
        /// </summary>
        ServiceResponse<List<Object>> GetLibraryByType(FinxContext finxContext, LibraryType type);
        ServiceResponse<IQueryable<LibrariesWithSolutionsCountModel>> GetlibrariesWithSolutionCount(FinxContext finxContext);
        ServiceResponse<IQueryable<NewLibrary>> GetReferenceDataLibraryByName(Guid TenantId, Guid TeamspaceId, string Libraryname);

        /// <summary>
        /// Checking whether libraries can be deleted is a separate step from DeleteLibraries, which
        /// takes the same id array.
        /// </summary>
        Task<ServiceResponse<bool>> ValidateDeleteItemAsync(Guid[] libraryIds);
        Task<ServiceResponse<bool>> DeleteLibraries(Guid[] libraryIds);
        
    }
}
