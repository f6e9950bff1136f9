/*
 * Declares data access for script file records (FR_FileInfo_ScriptFiles), on top of the add,
 * update, delete, query, save and transaction members inherited from IRepository. Most lookups are
 * scoped by tenant, teamspace and store ids, and some filter by a user id and a long mask together
 * with a filter expression. Methods returning IQueryable let callers add filtering or paging
 * before the query runs, while the projection lookups return one shaped result. Other members
 * expose the underlying context, build a new one from a model builder, or return strings built
 * from a store, a script and a JObject of properties.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;

namespace MelriTro.DAL
{
    public interface IFileInfoScriptRepository : IRepository<FR_FileInfo_ScriptFiles>
    {
        /// <summary>
        /// Returns the concrete FinxDbContext type, not the IFinxDbContext interface, so code using
        /// it depends on that class.
        /// </summary>
        FinxDbContext GetFinxDbContext();
        /// <summary>
        /// Synchronous and returns a bool, unlike the inherited Delete, which returns the entity.
        /// </summary>
        bool DeleteCascading(FR_FileInfo_ScriptFiles entity);


        /// <summary>
        /// Takes a short version alongside the filter; being an expression tree, the filter can be
        /// translated by a LINQ provider rather than run in memory.
        /// </summary>
        Task<bool> DeleteAsync(short version, Expression<Func<FR_FileInfo_ScriptFiles, bool>> condition);
        /// <summary>
        /// This overload adds a store id; the GetByAccess overload further down takes only the
        /// filter, user id and mask.
        /// </summary>
        IQueryable<FR_FileInfo_ScriptFiles> GetByAccess(Expression<Func<FR_FileInfo_ScriptFiles, bool>> condition, Guid UserId, long Mask,Guid StoreId);
        /// <summary>
        /// BlobType is optional and defaults to "Rfq"; the other script lookups here take no blob
        /// type.
        /// </summary>
        ScriptProjectionEnt GetScriptById(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid scriptId, string BlobType = "Rfq");
        ScriptProjectionEnt GetScriptWithInfoOnly(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid scriptId);
        /// <summary>
        /// Same keys as GetScriptWithInfoOnly plus a short Version, and returns the version-aware
        /// projection type.
        /// </summary>
        ScriptProjectionWithVersionEnt GetScriptWithInfoOnlyVersion(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid scriptId, short Version);
        /// <summary>
        /// Looks up by file and library names instead of ids, so only the tenant and teamspace ids
        /// scope it.
        /// </summary>
        ScriptProjectionEnt GetScriptByName(Guid tenantId, Guid teamspaceId, string filename, string libraryname);
        Task<List<PermissionGrouping>> GetSolutionPermissionPermissionsAsync(FR_FileInfo_ScriptFiles scriptInfo);
        /// <summary>
        /// Returns Task&lt;object&gt;, as do the supporting document lookups, so callers must cast
        /// the result to the type the implementation produces.
        /// </summary>
        Task<object> GetSolutionInputfile(Guid InputFileId);
        Task<object> GetSolutionSupportingDocument(Guid SupportingDocumentId);

        IQueryable<FR_FileInfo_ScriptFiles> GetByAccess(Expression<Func<FR_FileInfo_ScriptFiles, bool>> condition, Guid UserId, long Mask);
        DataTemplateProjectionEnt GetDataTemplateById(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid DataTemplateId);
        object GetSolutionWorkflowFile(Guid workflowId);
        /// <summary>
        /// TeamspaceId is nullable here, unlike in getAllAppTemplates.
        /// </summary>
        IQueryable<ScripsInfowithLibName> getAllAppsSolutions(Guid UserId, Guid? TeamspaceId, Guid TenantId);
        /// <summary>
        /// Returns the projection directly, not a Task.
        /// </summary>
        ScriptProjectionWithoutContentEnt GetSolutionWithoutContentByIdAsync(Guid tenantId, Guid teamspaceId, Guid StoreId, Guid scriptId);

        IQueryable<ExcelTemplates> getAllAppTemplates(Guid UserId, Guid TeamspaceId, Guid TenantId, long Mask);
        /// <summary>
        /// Takes a DbModelBuilder and returns a base Entity Framework DbContext, not the
        /// FinxDbContext type.
        /// </summary>
        System.Data.Entity.DbContext CreateNewDBContext(System.Data.Entity.DbModelBuilder dbModelBuilder);
        Task<bool> CreateReferenceDataLibraryView(Guid StoreId, Guid ScriptId, JObject properties, string solutionName);

        IQueryable<ScripsInfowithLibName> getSolutionHistory(Guid TeamspaceId, Guid TenantId, Guid libraryId, Guid solutionId);
        IQueryable<AppSolutionsWithTaskProcessCount> GetAppSolutionswithTaskCountV2(Guid UserId, Guid TeamspaceId, Guid TenantId);
        IQueryable<AppSolutionsLibraryProcesseswithPermission> GetAppSolutionswithProcessCount(Expression<Func<AppSolutionsLibraryProcesseswithPermission, bool>> condition);
        /// <summary>
        /// Returns a string rather than executing anything; filterQuery may be omitted.
        /// </summary>
        string SelectReferenceDataLibraryQuery(Guid StoreId, Guid ScriptId, JObject properties, string solutionViewName, string filterQuery = "");
        /// <summary>
        /// Takes a dictionary of field mappings where the other variant takes a filter string.
        /// </summary>
        string SelectReferenceDataLibraryQueryForOData(Guid StoreId, Guid ScriptId, JObject properties, string solutionViewName, Dictionary<string, string> fieldMappings);
        /// <summary>
        /// The result is loaded into a List asynchronously, so unlike the IQueryable methods it
        /// can't be composed further.
        /// </summary>
        Task<List<AppSolutionsWithDataItemCount>> GetAppSolutionswithDataItemCount(Guid UserId, Guid TeamspaceId, Guid TenantId, string filters);
        List<FR_SolutionInfo> GetAllAppsAndGlobalSolutions(Guid? TeamspaceId, Guid TenantId);
        FR_FileInfo_ScriptFiles GetSolutionMetadata(string teamspaceName, string libraryName, string solutionName);
        /// <summary>
        /// Runs a stored procedure with the given parameters and maps each row onto T by column name.
        /// </summary>
        Task<List<T>> ExecuteReaderCommand<T>(string storedProcedureName, System.Data.SqlClient.SqlParameter[] prm);
        Task<object> GetSolutionSupportingDocument(Guid solutionId, string SupportingDocumentname);
        IQueryable<AppSolutionsLibraryTask> GetAppSolutionswithTaskCount(Expression<Func<AppSolutionsLibraryTask, bool>> condition);
        IQueryable<ExcelTemplates> GetSolutionsByLibraryId(Expression<Func<FR_FileInfo_ScriptFiles, bool>> condition, Guid? UserId);

        /// <summary>
        /// ids arrive as one string with an int level, while MarkForDeletion takes a
        /// List&lt;Guid&gt;.
        /// </summary>
        Task<bool> ValidateDeleteItem(string ids, int ItemLevel);
        Task<bool> MarkForDeletion(List<Guid> SolutionIds);
    }
}
