/*
 * Declares five contracts: locales, managers and reportees, time zones, data items with their
 * forms, attachments, supporting documents and versions, and process history, assignments and
 * locks. Most members wrap results in ServiceResponse. The form-item methods, GetFormAttachmentXML
 * and GetChildProcesssExists return raw values or plain Tasks instead. Many data-item and process
 * calls take a FinxContext first, followed by library or store and solution Guids that locate the
 * item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MelriTro.DAL.Entities.UG;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Models.WF;

namespace MelriTro.SharedInfra.IServices
{
    /// <summary>
    /// Interface: Locale
    /// </summary>
    public interface ILocaleService
    {
        /// <summary>
        /// Get locale by id
        /// </summary>
        /// <returns>Locale details</returns>
        Task<ServiceResponse<LocaleModel>> GetById(int localeId);

        /// <summary>
        /// GetLocale returns a composable IQueryable of LocaleModel. Get instead takes query
        /// options as a plain object and returns a list of untyped objects.
        /// </summary>
        ServiceResponse<IQueryable<LocaleModel>> GetLocale();
        Task<ServiceResponse<List<object>>> Get(object odataQueryOptions);
    }

    /// <summary>
    /// Interface: Manager service
    /// </summary>
    public interface IManagerService
    {
        /// <summary>
        /// This is synchronous, unlike the other manager members, and returns UserModel entries for
        /// the given managerId.
        /// </summary>
        ServiceResponse<List<UserModel>> GetAllReporteeForManager(Guid managerId);

        Task<ServiceResponse<List<object>>> GetAllManagersForAccount(object odataQueryOptions);
        Task<ServiceResponse<bool>> UpdateManagerOfUser(Guid userId, Guid newManagerId);
    }


    /// <summary>
    /// Interface: Master data service
    /// </summary>
    public interface IMasterDataService
    {
        /// <summary>
        /// Get time zones
        /// </summary>
        /// <returns>Timezone list</returns>
        Task<ServiceResponse<ICollection<TimeZoneModel>>> GetTimeZones();

        /// <summary>
        /// Get time zone by id
        /// </summary>
        /// <param name="timeZoneId">Time zone ID</param>
        /// <returns>Time zone details</returns>
        Task<ServiceResponse<TimeZoneModel>> GetTimeZoneById(int timeZoneId);
    }

    public interface INewDataItemService
    {
        Task<ServiceResponse<object>> CheckDataItemByNameAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId, string Title);
        ServiceResponse<IQueryable<DataFileListItem>> GetSolutionDataItemsAsync(FinxContext finxContext, Guid LibraryId, Guid SoluionId);

        /// <summary>
        /// GetDataFileByIdAsync is overloaded. This form takes library, solution and item Guids,
        /// and the later one takes only solution and item. Both return synchronously.
        /// </summary>
        ServiceResponse<object> GetDataFileByIdAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid ItemId);

        /// <summary>
        /// SubmitSync, ResubmitSync and ReSubmitSync all take the payload as a JObject plus
        /// triggerWF. The two resubmit forms add the existing item's Guid.
        /// </summary>
        Task<ServiceResponse<bool>> SubmitSync(FinxContext finxContext, bool triggerWF, JObject JsonObj, Guid LibraryId, Guid SolutionId);

        Task<ServiceResponse<bool>> ResubmitSync(FinxContext finxContext, bool triggerWF, JObject JsonObj, Guid LibraryId, Guid SolutionId, Guid dataitemid);

        Task<ServiceResponse<object>> GetDataFileWithoutBlobByIdAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid ItemId);
        /// <summary>
        /// A supporting document can be fetched by Guid or by name within one data item.
        /// GetDataFileSupportingDoc takes only a list of file Guids, with no context.
        /// </summary>
        Task<ServiceResponse<object>> GetDataFileSupportingDocument(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid DataItemId, Guid SupportingDocumentId);
        Task<ServiceResponse<object>> GetDataFileSupportingDocument(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid DataItemId, string SupportingDocumentName);
        Task<ServiceResponse<object>> GetDataFileSupportingDoc(List<Guid> FileId);

        Task<ServiceResponse<object>> GetDataFileDbObject(Guid StoreId, Guid FileId);

        /// <summary>
        /// This shares its signature with UpdateDataFileMetadata: store and data file Guids,
        /// metadata as string key/value pairs, and an IsSystemUpdate flag.
        /// </summary>
        Task<ServiceResponse<bool>> UpdateTaskDataFileMetadata(Guid StoreId, Guid DataFileID, Dictionary<string, string> metaData, bool IsSystemUpdate);

        //following method is used to update both metadata and blob  
        Task<ServiceResponse<object>> UpdateDataFileProperties(FileProperties fileProperties, bool IsSystemUpdate, byte[] fileBlob = null);

        Task<ServiceResponse<bool>> UpdateDataFileMetadata(Guid StoreId, Guid DataFileID, Dictionary<string, string> metaData, bool IsSystemUpdate);

        Task<ServiceResponse<bool>> CompleteTransactionDataFileOperation(FinxContext finxContext, Guid StoreId, Guid DataFileID, DataFileStatus dataFileStatus);

        ServiceResponse<object> GetDataFileByIdAsync(FinxContext finxContext, Guid SolutionId, Guid ItemId);

        Task<ServiceResponse<bool>> ReSubmitSync(FinxContext finxContext, bool triggerWF, JObject JsonObj, Guid LibraryId, Guid SolutionId, Guid ItemId);

        /// <summary>
        /// This receives the whole HttpRequestMessage rather than parsed options, and returns a
        /// JObject instead of a typed list.
        /// </summary>
        Task<ServiceResponse<JObject>> GetSolutionDataItemsExtendedAsync(FinxContext finxContext, Guid StoreId, Guid SolutionId, HttpRequestMessage httpRequestMessage);

        Task<ServiceResponse<object>> GetVersionhistory(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid ItemId);

        

        /// <summary>
        /// Returns the new item's Guid directly. UpdateFormItem, DeleteFormItem and CloneFormItem
        /// address an item by such a dataItemId.
        /// </summary>
        Task<Guid> CreateNewFormItem(FinxContext finxContext,
           Guid LibraryId,
           Guid SolutionId,
           string      title,
           string      formXml,
           string      description,
           string      SolutionName);

        /// <summary>
        /// fieldsToUpdate names, as strings, which fields this call targets.
        /// </summary>
        Task UpdateFormItem(FinxContext finxContext,
                            Guid dataItemId,
                            string formXml,
                            string formDescription,
                            List<string> fieldsToUpdate);

        Task DeleteFormItem(FinxContext finxContext, Guid dataItemId);

        Task<ServiceResponse<object>> GetFormItemDbObject(Guid DataItemId);

        /// <summary>
        /// Takes the source dataItemId, a composerPackageId and a new title, and returns a Guid.
        /// </summary>
        Task<Guid> CloneFormItem(FinxContext finxContext, Guid dataItemId, Guid composerPackageId, string newTitle);

        Task<bool> IsDuplicateTitle(FinxContext finxContext, Guid LibraryId, string Title);
        ServiceResponse<DownloadDataFile> DownloadFileByIdAsync(Guid solutionId, Guid ItemId);

        Task AddFormItemAttachments(Guid dataItemId, List<FormAttachmentFile> filesToAdd, List<string> dontReplaceBindings);

        Task DeleteFormAttachments(Guid dataItemId, List<string> filesToBeRemoved);
        Task<ServiceResponse<object>> GetDataItemSupportingDocsBytes(FinxContext finxContext,Guid DataItemId, List<string> SupportingDocumentName);

        /// <summary>
        /// This takes the same ids, library and solution as DeleteDataFiles, so a caller can run
        /// this check first with identical arguments.
        /// </summary>
        Task<ServiceResponse<bool>> ValidateDeleteItemAsync(Guid[] DataItemIds,  Guid libraryId, Guid SolutionId);

        string GetFormAttachmentXML(Guid dataItemId);

        Task<ServiceResponse<bool>> DeleteDataFiles(Guid[] DataItemIds, Guid libraryId, Guid SolutionId);

        Task<ServiceResponse<object>> GetFormItemDbObjectForSpecificTeamspace(Guid DataItemId, Guid teamspaceId);

        ServiceResponse<IQueryable<DataFileListItemWithSupporitngDocsDetails>> GetDataFileAllVersions(FinxContext finxContext, Guid SolutionId, Guid DataItemId);
    }

    public interface IProcessQueryService
    {
        ServiceResponse<List<ProcessHistoryModel>> GetProcessHistoryByFileId(Guid StoreId, Guid FileId, bool IncludeChild);
        /// <summary>
        /// The threshold arrives as a count plus ThresholdUnits, next to flags for child processes,
        /// auto-approved entries and sorting by completion date.
        /// </summary>
        ServiceResponse<List<ProcessHistoryModel>> GetProcessHistoryByProcessId(Guid Id, bool IncludeChild,int Threshold,MelriTro.SharedInfra.Enums.ThresholdUnits theThresholdUnits,bool includeAutoApproved,bool blnSortByCompletionDate,Guid ParentAssignmentId);

        /// <summary>
        /// Threshold and ThresholdUnits also pair here and in GetSolutionProcesses.
        /// GetSolutionProcessesForSite takes Threshold alone, without units.
        /// </summary>
        ServiceResponse<IQueryable<ProcessModelOData>> GetAllProcesses(FinxContext finxContext, int Threshold, MelriTro.SharedInfra.Enums.ThresholdUnits thresholdUnits);
        ServiceResponse<IQueryable<ProcessModelOData>> GetSolutionProcesses(FinxContext finxContext, Guid LibraryId, Guid SoluionId, int Threshold, MelriTro.SharedInfra.Enums.ThresholdUnits thresholdUnits, bool CheckDataItemPermission);

        /// <summary>
        /// Returns a plain bool without the ServiceResponse wrapper.
        /// </summary>
        bool GetChildProcesssExists(Guid processId);
        
        ServiceResponse<IQueryable<AssignmentViewModel>> GetAllAssignmentsByProcessId(FinxContext finxContext, Guid processId);

        ServiceResponse<IList<SwimlaneListModel>> GetAllPerformersByProcessId(Guid processId);

        /// <summary>
        /// This and GetAllUserAssignmentForBulkReassignment take the user Guid and a list of
        /// teamspace Guids, so both cover several teamspaces per call.
        /// </summary>
        ServiceResponse<IQueryable<BulkReassignmentProcessModel>> GetAllRunningProcessOfUserForBulkReassignment(FinxContext finxContext, Guid UserId, List<Guid> teamSpaces);

        ServiceResponse<IQueryable<AssignmentViewModel>> GetAllUserAssignmentForBulkReassignment(FinxContext finxContext, Guid UserId, List<Guid> teamSpaces);


        ServiceResponse<IQueryable<ProcessModelOData>> GetSolutionProcessesForSite(FinxContext finxContext, Guid TeamSpaceId, Guid LibraryId, Guid SoluionId, int Threshold);

        ServiceResponse<bool> CanAbortProcess(Guid processId);
        /// <summary>
        /// The locked-task count comes back synchronously as an int inside ServiceResponse.
        /// </summary>
        ServiceResponse<int>  GetProcessLockedTaskCount(FinxContext finxContext, Guid processId);
    }
}
