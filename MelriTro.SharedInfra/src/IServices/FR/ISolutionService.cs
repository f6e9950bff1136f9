/*
 * Declares the service contract for solutions held in libraries: lookup by id or title, reads of
 * their script, input, supporting-document and data-template files, submission from JSON,
 * permissions, custom fields, per-app counts, downloads and deletion. Most calls take a
 * FinxContext first, then a library or store id, and wrap their result in ServiceResponse. Members
 * that take a short Version mirror an unversioned member with the same other parameters. Listing
 * calls return IQueryable, so callers can add filtering or paging operators before the query is
 * enumerated.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.IServices.FR
{
    public interface ISolutionService
    {
        Task<ServiceResponse<object>> CheckSolutionByNameAsync(FinxContext finxContext, Guid LibraryId, string Title);
        /// <summary>
        /// Returns ServiceResponse directly rather than a Task, so callers do not await it; the
        /// IQueryable inside lets a caller compose further operators before enumeration.
        /// </summary>
        ServiceResponse<IQueryable<ScriptFileInfo>> GetSolutionsAsync(FinxContext finxContext, Guid LibraryId);
        ServiceResponse<object> GetSolutionByIdAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId);
        Task<ServiceResponse<object>> GetInternalScriptFileByIdAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid ScriptFileId);
        ServiceResponse<object> GetScriptWithInfoOnlyAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid ScriptFileId);
        ServiceResponse<object> GetScriptByName(FinxContext finxContext, string scriptname, string libraryname);
        Task<ServiceResponse<object>> GetSolutionInputfile(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid InputFileId);
        /// <summary>
        /// Same lookup as GetInternalScriptFileByIdAsync, with an added short Version that picks
        /// one stored version.
        /// </summary>
        Task<ServiceResponse<object>> GetInternalScriptFileByIdVersionAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid ScriptFileId, short Version);
        ServiceResponse<object> GetScriptWithInfoOnlyVersionAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid ScriptFileId, short Version);
        Task<ServiceResponse<object>> GetSolutionVersionInputfile(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid InputFileId, short Version);
        /// <summary>
        /// Takes the submitted solution as a raw JObject, with the triggerWF flag passed before it
        /// and the library id last.
        /// </summary>
        Task<ServiceResponse<bool>> SubmitSync(FinxContext finxContext, bool triggerWF, JObject JsonObj, Guid LibraryId);
        Task<ServiceResponse<object>> GetSolutionSupportingDocument(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid SupportingDocumentId);
        Task<ServiceResponse<object>> GetSolutionVersionSupportingDocument(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid SupportingDocumentId, short Version);
        ServiceResponse<IQueryable<ScriptFileInfo>> GetSolutionsForSubmitAsync(FinxContext finxContext, Guid LibraryId);
        Task<ServiceResponse<object>> GetSolutionDataTemplate(FinxContext finxContext, Guid LibraryId, Guid SolutionId);
        Task<ServiceResponse<ScriptFileInfo>> GetSolutionByNameAsync(FinxContext finxContext, Guid LibraryId, string Title);
        Task<ServiceResponse<List<PermissionModel>>> GetSolutionPermissionPermissionsAsync(FinxContext finxContext, Guid StoreId, Guid SolutionId);
        /// <summary>
        /// Reset, create and update use the same List&lt;PermissionModel&gt; type as the read
        /// above, so one model shape flows both in and out.
        /// </summary>
        Task<ServiceResponse<List<PermissionModel>>> ResetSolutionPermission(FinxContext finxContext, Guid StoreId, Guid SolutionId);
        Task<ServiceResponse<List<PermissionModel>>> CreateSolutionUniquePermission(FinxContext finxContext, Guid libraryId, Guid solutionid, List<PermissionModel> libPermission);
        Task<ServiceResponse<List<PermissionModel>>> UpdateSolutionPermission(FinxContext finxContext, Guid libraryId, Guid solutionid, List<PermissionModel> libPermission);

        /// <summary>
        /// Unlike most members here, these three take no FinxContext, only store and object ids;
        /// the metadata updates take string-to-string dictionaries.
        /// </summary>
        Task<ServiceResponse<object>> GetScriptDbObject(Guid StoreId, Guid FileId);
        Task<ServiceResponse<bool>> UpdateScriptFileMetadata(Guid StoreId, Guid ScriptId, Dictionary<string, string> metaData);
        Task<ServiceResponse<bool>> UpdateTaskScriptMetadata(Guid StoreId, Guid ScriptId, Dictionary<string, string> metaData);
        /// <summary>
        /// Returns a plain bool, not a Task or ServiceResponse, so the call is synchronous and
        /// carries no error detail.
        /// </summary>
        bool CheckAttachmentAsync(FinxContext finxContext, Guid StoreId1, Guid scriptID);
        Task<ServiceResponse<SolutionFile>> GetWorkflowBySolutionIdAsync(FinxContext finxContext, Guid libraryId, Guid solutionId);
        Task<ServiceResponse<SolutionFile>> SaveSolutionFileAsync(SolutionFile solutionFile);
        /// <summary>
        /// Save takes only the SolutionFile, while update also takes the SolutionId as a separate
        /// argument.
        /// </summary>
        Task<ServiceResponse<SolutionFile>> UpdateSolutionFileAsync(SolutionFile solutionFile, Guid SolutionId);
        ServiceResponse<IQueryable<SolutionInfo>> GetAllAppsSolutions(FinxContext finxContext);
        ServiceResponse<IQueryable<SolutionInfo>> GetAppSolutions(FinxContext finxContext);
        Task<ServiceResponse<bool>> ReSubmitSync(FinxContext finxContext, bool triggerWF, JObject JsonObj, Guid LibraryId);
        ServiceResponse<object> GetSolutionWithoutContentByIdAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId);
        Task<ServiceResponse<List<PutPPF>>> UpdateCustomFields(FinxContext finxContext, Guid LibraryId, Guid SolutionId, List<PutPPF> pPFProperties);
        /// <summary>
        /// The result is keyed by string; ProvideLibPerm is a flag passed along with the store and
        /// solution ids.
        /// </summary>
        Task<ServiceResponse<Dictionary<string, SolutionPermissionModel>>> GetUserSolutionPermissionPermissionsAsync(FinxContext finxContext, Guid StoreId, Guid SolutionId, bool ProvideLibPerm);
        /// <summary>
        /// fieldviewtype is dynamic, so its members are bound at run time and type errors appear
        /// only when the call runs.
        /// </summary>
        Task<ServiceResponse<List<GetPPF>>> GetCustomFieldsForFieldViewtype(FinxContext finxContext, Guid solutionId, dynamic fieldviewtype);
        ServiceResponse<IQueryable<ScriptFileInfo>> getAllAppTemplates(FinxContext finxContext, long Permission);
        ServiceResponse<IQueryable<ScriptFileInfo>> GetVersionhistory(FinxContext finxContext, Guid LibraryId, Guid SolutionId);
        ServiceResponse<IQueryable<AppSolutionsWithTaskCountModel>> GetAppSolutionswithTaskCount(FinxContext finxContext);
        ServiceResponse<IQueryable<AppSolutionsWithTaskCountandProcessTypeModel>> GetAppSolutionswithTaskCountV2(FinxContext finxContext);
        ServiceResponse<IQueryable<AppSolutionsWithProcessCountModel>> GetAppSolutionswithProcessCount(FinxContext finxContext);
        /// <summary>
        /// filters is a plain string, and the result is a materialised List rather than the
        /// composable IQueryable that the sibling count methods return.
        /// </summary>
        Task<ServiceResponse<List<AppSolutionsWithDataItemCountModel>>> GetAppSolutionswithDataItemCount(FinxContext finxContext, string filters);
        /// <summary>
        /// The download calls return ServiceResponse&lt;dynamic&gt;, so callers must know the
        /// payload shape at run time; each takes a DownloadFile that names the file.
        /// </summary>
        Task<ServiceResponse<dynamic>> DownloadScriptFile(FinxContext finxContext, Guid LibraryId, Guid SolutionId, DownloadFile ScriptFile);
        Task<ServiceResponse<dynamic>> DownloadSupportingDocument(FinxContext finxContext, Guid LibraryId, Guid SolutionId, DownloadFile SupportingDocument);
        Task<ServiceResponse<dynamic>> DownloadInputFile(FinxContext finxContext, Guid LibraryId, Guid SolutionId, DownloadFile InputFileName);
        /// <summary>
        /// Same parameters as SubmitSync, plus the solution id.
        /// </summary>
        Task<ServiceResponse<bool>> TemplateReviseSubmitSync(FinxContext finxContext, bool triggerWF, JObject JsonObj, Guid LibraryId,Guid solutionid);
        /// <summary>
        /// Both take arrays of ids, so several items are checked or deleted in one call, all within
        /// the given library id.
        /// </summary>
        Task<ServiceResponse<bool>> ValidateDeleteItemAsync( Guid[] DataItemIds,  Guid libraryId);
        Task<ServiceResponse<bool>> DeleteSolutionFiles(Guid[] SolutionIDs, Guid libraryId);
    }
}
