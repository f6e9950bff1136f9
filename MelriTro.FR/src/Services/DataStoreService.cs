/*
 * Handles solution data in a data store: checking and marking solutions for deletion, reading a
 * solution's stored blob of type Rfq, and describing a published reference solution with its
 * schema columns. Each method reports its outcome through a ServiceResponse with a status and
 * error codes, so not-found and empty input do not throw. Deletion runs in order: validate every
 * id, mark the ids through the script repository, log each latest marked row with the
 * deleted-marked-objects service, then save once. The injected FinxContext supplies the team space
 * used to scope the field-details lookup and the not-found messages.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.DAL.IRepositories;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Extensions;
using MelriTro.SharedInfra.IFinxEmailWrapper;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.IS;
using MelriTro.SharedInfra.IServices.UG;
using MelriTro.SharedInfra.Models;
namespace MelriTro.FR.Services
{
    public partial class DataStoreService : IDataStoreService
    {
        private readonly IReferenceDataSolutionService iIntegrationServerSchemaService;
        private readonly IFileInfoScriptRepository iFileInfoScriptRepository;
        private readonly IFileMetaInfoScriptFileRepository iFileMetaInfoScriptFileRepository;
        private readonly IFileBlobScriptRepository iFileBlobScriptRepository;
        private readonly IFileInfoDataRepository iFileInfoDataRepository;
        private readonly ILibraryRepository libraryRepository;
        private readonly IFinxEmailWrapper finxEmailWrapper;
        private readonly IApplicationDefaultsService applicationDefaultsService;
        private readonly IUserRepository userRepository;
        private readonly ISqlManager sqlManager;
        private readonly ISolutionDatasetRepository iSolutionDatasetRepository;
        private readonly IDeletedMarkedObjectsService deletedMarkedObjectsService;
        /// <summary>
        /// Supplies TeamspaceId, which filters the GetFieldDetails query and appears in the
        /// GetReferenceSolution not-found message.
        /// </summary>
        private readonly FinxContext finxContext;
        private readonly ILogger<DataStoreService> Logger;

        /// <summary>
        /// Only stores the injected dependencies; no calls or checks run here.
        /// </summary>
        public DataStoreService(IFileInfoDataRepository iFileInfoDataRepository,
            IFileMetaInfoScriptFileRepository iFileMetaInfoScriptFileRepository,
            FinxContext finxContext,
            ILogger<DataStoreService> logger, IFinxEmailWrapper finxEmailWrapper,
            IReferenceDataSolutionService integrationServerSchemaService,
            IFileInfoScriptRepository iFileInfoScriptRepository,
            IFileBlobScriptRepository iFileBlobScriptRepository,
            ILibraryRepository libraryRepository,
            IApplicationDefaultsService applicationDefaultsService,
            IUserRepository userRepository,
            ISqlManager sqlManager,
            ISolutionDatasetRepository iSolutionDatasetRepository,
            IDeletedMarkedObjectsService deletedMarkedObjectsService
        )
        {
            this.iFileMetaInfoScriptFileRepository = iFileMetaInfoScriptFileRepository;
            this.finxContext = finxContext;
            this.iFileInfoScriptRepository = iFileInfoScriptRepository;
            this.Logger = logger;
            this.iIntegrationServerSchemaService = integrationServerSchemaService;
            this.iFileBlobScriptRepository = iFileBlobScriptRepository;
            this.iFileInfoDataRepository = iFileInfoDataRepository;
            this.libraryRepository = libraryRepository;
            this.finxEmailWrapper = finxEmailWrapper;
            this.applicationDefaultsService = applicationDefaultsService;
            this.userRepository = userRepository;
            this.sqlManager = sqlManager;
            this.iSolutionDatasetRepository = iSolutionDatasetRepository;
            this.deletedMarkedObjectsService = deletedMarkedObjectsService;
        }
        #region PUBLIC Methods
        /// <summary>
        /// Runs the delete check for each id and folds the results into one response: BadRequest
        /// wins first, then AddDataFailed, otherwise the response for the first id.
        /// </summary>
        public async Task<ServiceResponse<bool>> ValidateDeleteItemAsync(Guid[] DataItemIds, Guid libraryId)

        {
            // A null or empty array returns BadRequest at once, and no repository call is made.
            if (DataItemIds == null || DataItemIds.Length == 0)
            {
                ServiceResponse<bool> serviceResp = new ServiceResponse<bool>();
                serviceResp.ResponseStatus = ResponseStatus.BadRequest;
                serviceResp.AddError("ITEMID_COLLECTION_EMPTY", "Please specify required parameters, Item Collection was null or empty.");
                return serviceResp;
            }

            List<Task<ServiceResponse<bool>>> taskList = new List<Task<ServiceResponse<bool>>>();
            foreach (var itemId in DataItemIds)
            {
                // ValidateDeleteAsync hands back already-completed tasks, so the checks run one
                // after another in array order inside this loop, and WhenAll only gathers their
                // results.
                taskList.Add(ValidateDeleteAsync(itemId));
            }


            var response = await Task.WhenAll(taskList);
            if (response.Any(p => (p.ResponseStatus == ResponseStatus.BadRequest)))
            {
                return response.FirstOrDefault(p => (p.ResponseStatus == ResponseStatus.BadRequest));
            }
            else if (response.Any(p => (p.ResponseStatus == ResponseStatus.AddDataFailed)))
            {
                return response.FirstOrDefault(p => (p.ResponseStatus == ResponseStatus.AddDataFailed));
            }
            else
            {
                // For ids [a, b] where neither status is BadRequest or AddDataFailed, the response
                // returned is the one for a.
                return response.FirstOrDefault();
            }
        }

        /// <summary>
        /// Validates one solution through the repository's delete check. It completes before it
        /// returns, because the checks share one context, which runs one command at a time.
        /// </summary>
        private Task<ServiceResponse<bool>> ValidateDeleteAsync(Guid solutionId)
        {
            bool canDelete = iFileInfoScriptRepository.ValidateDeleteItem(solutionId.ToString(), (int)ItemLevel.Solution).GetAwaiter().GetResult();
            // The status is Success whenever the repository call returns, and Result carries its
            // answer for this id.
            return Task.FromResult(new ServiceResponse<bool> { ResponseStatus = ResponseStatus.Success, Result = canDelete });
        }

        /// <summary>
        /// Validates the given solutions, then marks them for deletion and logs them.
        /// Deletion happens only when validation reports Success with Result true.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeleteSolutionAsync(Guid[] Id)
        {
            bool validationResp = new bool();
            ServiceResponse<bool> deleteSolutionServiceResp = new ServiceResponse<bool>();
            // ValidateDeleteItemAsync does not use the library id.
            var validationResponse = await ValidateDeleteItemAsync(Id, Guid.Empty);
            bool IsMarkForDeletionPerformed = false;
            // For an empty Id array, validation returns BadRequest, so neither branch below runs
            // and the response goes back without a status or errors set here.
            if (validationResponse.ResponseStatus == ResponseStatus.Success)
            {
                if (validationResponse.Result == true)
                {
                    validationResp = true;
                }
                else
                {
                    bool markDelete = await iFileInfoScriptRepository.MarkForDeletion(Id.ToList());
                    // When validation succeeds but its Result is false, the caller receives
                    // DeleteDataFailed with a DELETE_FAILED error.
                    deleteSolutionServiceResp.ResponseStatus = ResponseStatus.DeleteDataFailed;
                    deleteSolutionServiceResp.AddError("DELETE_FAILED", "DELETE_FAILED");
                }
            }
            // validationResp becomes true only when validation allows the deletion. Every other
            // path leaves it false and returns the response as built above.
            if (validationResp)
            {
                if (!IsMarkForDeletionPerformed)
                {
                    // Marking goes through the public MarkForDeletion wrapper, and if it reports
                    // false, no rows are logged or saved.
                    if (await MarkForDeletion(Id) == true)
                    {
                        // Each latest solution row is logged, and only after marking reports success.
                        foreach (var scriptFile in await iFileInfoScriptRepository.GetAllAsync(y => Id.Contains(y.ScriptId) && y.IsLatest))
                            await LogDeletedMarkedObject(scriptFile);
                        // A single save runs after the logging loop, so it covers all the rows
                        // logged above rather than one per row.
                        await iFileInfoScriptRepository.SaveChangesAsync();
                    }
                }
                // Success with Result true is set here whether or not marking reported true.
                deleteSolutionServiceResp.ResponseStatus = ResponseStatus.Success;
                deleteSolutionServiceResp.Result = validationResp;
            }
            return deleteSolutionServiceResp;
        }

        /// <summary>
        /// Forwards the row's ScriptId and FileName to the deleted-marked-objects service at
        /// Solution level, and always reports true.
        /// </summary>
        public async Task<bool> LogDeletedMarkedObject(FR_FileInfo_ScriptFiles ScriptFiles)
        {
            deletedMarkedObjectsService.LogDeletedMarkedObject(ScriptFiles.ScriptId, ItemLevel.Solution, ScriptFiles.FileName);
            return true;
        }

        /// <summary>
        /// Passes the ids to the repository as a list and returns its answer unchanged.
        /// </summary>
        public async Task<bool> MarkForDeletion(Guid[] Id)
        {
            return await iFileInfoScriptRepository.MarkForDeletion(Id.ToList());

        }

        /// <summary>
        /// Finds the file id of the solution's Rfq blob in the metadata rows, then loads that
        /// blob's content, while LibraryId appears only in the not-found message.
        /// </summary>
        public async Task<ServiceResponse<byte[]>> GetReferenceSolution(Guid LibraryId, Guid SolutionId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<byte[]> serviceResponse = new ServiceResponse<byte[]>();

            // The Where and Select build a query that FirstOrDefaultAsync runs, taking the first
            // matching row's FileID.
            Guid? resultId = await iFileMetaInfoScriptFileRepository.Get(x => x.ScriptId == SolutionId
            && x.BlobType == (int)FR.Constant.BlobType.Rfq).Select(y => y.FileID).FirstOrDefaultAsync();


            if (resultId.HasValue)
            {
                Logger.LogInformation("Solution Found");

                // If no blob row has that file id, fileContent comes back as the default for its
                // type, and the response is still marked Success.
                var fileContent = await iFileBlobScriptRepository.Get(x => x.FileID == resultId.Value).Select(y => y.FileContent).FirstOrDefaultAsync();
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = fileContent;
            }
            else
            {
                // The status is not set on this path, so it keeps whatever value a new
                // ServiceResponse starts with.
                Logger.LogError("Solution_NOT_FOUND", $"ScriptFile with TeamSpace: {finxContext.TeamspaceId}, StoreId: {LibraryId} and ScriptId: {SolutionId} doesn't exist");
                serviceResponse.AddError("Solution_NOT_FOUND", $"ScriptFile with TeamSpace: {finxContext.TeamspaceId}, StoreId: {LibraryId} and ScriptId: {SolutionId} doesn't exist");
            }

            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Finds the latest published reference solution whose file name matches exactly in the
        /// given library and current team space, and maps it with its schema columns into a
        /// GetSchemaPost.
        /// </summary>
        public async Task<ServiceResponse<GetSchemaPost>> GetFieldDetails(string name, Guid libraryId)
        {
            Logger.LogDebug("Entering");

            var serviceResponse = new ServiceResponse<GetSchemaPost>();
            // InternalServerError is only a starting value, because both branches below replace
            // it.
            serviceResponse.ResponseStatus = ResponseStatus.InternalServerError;
            var resultFile = await iFileInfoScriptRepository.GetSingle(x => x.FileName == name && x.StoreId == libraryId && x.TeamspaceId == finxContext.TeamspaceId && x.IsLatestPublishedRefernceSolution == true);

            if (resultFile != null)
            {
                GetSchemaPost getSchemaPost = new GetSchemaPost()
                {
                    id = resultFile.ScriptId,
                    Name = resultFile.FileName,
                    Scope = resultFile.Scope,
                    Type = resultFile.Category,
                    Description = resultFile.Description,
                    ReferenceSchemaType = resultFile.ReferenceSchemaType,
                    Status = resultFile.Status,
                    DataStoreSchemaColumns = new List<DataSourceSchemaColumns>()
                };
                // The columns are built from the row's FR_FileInfo_ReferenceSchemaInfo and
                // appended to the empty list created just above.
                getSchemaPost.DataStoreSchemaColumns.AddRange(GetReferenceSchemaColumnsFromSolution(resultFile.FR_FileInfo_ReferenceSchemaInfo, true));
                serviceResponse.Result = getSchemaPost;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                Logger.LogError("Solution_NOT_FOUND", $"Solution {name} does not exists");
                serviceResponse.AddError("Solution_NOT_FOUND", $"Solution {name} does not exists");
                // A missing solution is reported as NoContent, carrying a Solution_NOT_FOUND
                // error.
                serviceResponse.ResponseStatus = ResponseStatus.NoContent;
            }

            Logger.LogDebug("Exiting");

            return serviceResponse;
        }
        #endregion
    }
}
