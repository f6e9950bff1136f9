/*
 * Stores and reads versioned solution files for a teamspace, keeping one "latest" metadata row per
 * solution with an attached content blob. Saving inserts a first version only when no latest row
 * with the same key exists. Updating either overwrites the blob in place for Draft solutions or
 * adds a new version row and clears IsLatest on the old one. The status update and the two read
 * methods find the latest row and map it to a SolutionFile. Each write serializes a small snapshot
 * of the row before and after the change and passes both to the audit log when auditing is
 * enabled.
 */
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Data.Entity;
using MelriTro.FR.Constant;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Constant;
using Newtonsoft.Json;

namespace MelriTro.FR.Services
{
    /// <summary>
    /// Every method goes through the injected repository. Writes are staged on tracked entities and
    /// committed by a single SaveChangesAsync call per operation, so a new version row and the old
    /// row's IsLatest change are saved together.
    /// </summary>
    public class ComposerPackageService : IComposerPackageService
    {
        /// <summary>
        /// Receives debug, information and error messages for each operation.
        /// </summary>
        private readonly ILogger<ComposerPackageService> Logger;
        /// <summary>
        /// Checked with IsAuditEnabled before each snapshot is built, so the JSON snapshots are
        /// only serialized when auditing is on.
        /// </summary>
        private readonly IAuditLog AuditLogger;

        /// <summary>
        /// Data access for the composer package rows. Every query, add, update and save in this
        /// class goes through it.
        /// </summary>
        private readonly IComposerPackageRepository composerPackageRepository = null;
        /// <summary>
        /// All three dependencies are supplied by the caller and stored unchanged.
        /// </summary>
        public ComposerPackageService(IComposerPackageRepository composerPackageRepository,
            ILogger<ComposerPackageService> Logger,
            IAuditLog AuditLogger)
        {
            this.composerPackageRepository = composerPackageRepository;
            this.Logger = Logger;
            this.AuditLogger = AuditLogger;
        }

        /// <summary>
        /// Is solution file exists
        /// </summary>
        /// <param name="finxContext"></param>
        /// <param name="SolutionName"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<int>> SolutionFileExistsAsync(FinxContext finxContext, SolutionCheckName SolutionName)
        {
            // Runs one count query. The caller reads the result as "how many latest rows in this
            // teamspace have this file name", and zero means the name is free.
            Logger.LogDebug("SolutionFileExistsAsync started");
            ServiceResponse<int> solutionFilesResponse = new ServiceResponse<int>();
            // Only the teamspace, the file name and IsLatest are filtered, so older versions of a
            // solution are not counted and the library or Excel solution is ignored.
            int count = await composerPackageRepository.IfExists(x => x.TeamspaceID == finxContext.TeamspaceId
                                                        && x.FileName == SolutionName.FileName
                                                        && x.IsLatest == true);
            // The status is Successful even when the count is zero, so callers must test Result
            // rather than ResponseStatus.
            solutionFilesResponse.ResponseStatus = ResponseStatus.Successful;
            solutionFilesResponse.Result = count;
            Logger.LogDebug("SolutionFileExistsAsync started");
            return solutionFilesResponse;
        }
        /// <summary>
        /// Save Solution File
        /// </summary>
        /// <param name="solutionFile"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<SolutionFile>> SaveSolutionFileAsync(SolutionFile solutionFile)
        {
            // Every exception is logged with its message and then thrown again, so the caller
            // still sees the failure.
            try
            {
                Logger.LogDebug("Entering");
                ServiceResponse<SolutionFile> serviceResponse = new ServiceResponse<SolutionFile>();
                FR_FileInfo_ComposerPkg ResultFile;
                // Excel solutions are treated as duplicates only within the same Excel solution
                // and library. For every other workflow type, the same file name anywhere in the
                // teamspace counts as a duplicate. For example, two Excel solutions named the same
                // under different libraries can both be saved.
                if (solutionFile.WorkflowType == LibraryType.ExcelSolution)
                {
                    Logger.LogDebug("Workflow Type - Excel Solution");
                    ResultFile = await composerPackageRepository.GetSingle(x => x.TeamspaceID == solutionFile.TeamspaceID
                                                                                  && x.ExcelSolutionId == solutionFile.ExcelSolutionID
                                                                                  && x.LibraryId == solutionFile.LibraryID
                                                                                  && x.FileName == solutionFile.FileName
                                                                                  && x.IsLatest == true);
                }
                else
                {
                    Logger.LogDebug("Library Type - Form Solution");
                    ResultFile = await composerPackageRepository.GetSingle(x => x.TeamspaceID == solutionFile.TeamspaceID
                                                                                  && x.FileName == solutionFile.FileName
                                                                                  && x.IsLatest == true);
                }

                // A new row is inserted only when no latest row matches. Otherwise the call fails
                // with a duplicate-name error and nothing is written.
                if (ResultFile == null)
                {

                    // ResultFile is null in this branch, so GetSolutionFileAudit returns an empty
                    // string and the audit records no old values for a creation.
                    string oldValues = string.Empty;
                    if (AuditLogger.IsAuditEnabled())
                    {
                        oldValues = GetSolutionFileAudit(ResultFile);
                    }
                    // The creator and creation time are copied into the modified fields, so a new
                    // row starts with identical created and modified information.
                    solutionFile.CreatedDate = DateTime.UtcNow;
                    solutionFile.ModifiedBy = solutionFile.CreatedBy;
                    solutionFile.ModifiedDate = solutionFile.CreatedDate;
                    // A fresh ComposerPkgID is generated here. UpdateSolutionFileAsync later looks
                    // rows up by this ID.
                    solutionFile.ComposerPkgID = Guid.NewGuid();
                    // The expression is true whatever IsLatest held, so a newly saved file is
                    // always the latest version.
                    solutionFile.IsLatest = !solutionFile.IsLatest || solutionFile.IsLatest;
                    // A version of 0 becomes 1. For example, a caller sending Version 0 stores
                    // version 1, while a caller sending 3 keeps 3.
                    solutionFile.Version = solutionFile.Version == 0 ? (short)1 : solutionFile.Version;
                    solutionFile.Locked = false;
                    solutionFile.State = EnumState.New;

                    // The same SolutionFile is mapped twice, once into the metadata row and once
                    // into the blob row. The blob gets its own new FileID and is attached through
                    // the navigation property, so adding the metadata row also stages the blob for
                    // insertion.
                    FR_FileInfo_ComposerPkg solutionFileResult = FRMap.mapper.Map<SolutionFile, FR_FileInfo_ComposerPkg>(solutionFile);
                    FR_FileBlob_SolutionFiles solutionBlobResult = FRMap.mapper.Map<SolutionFile, FR_FileBlob_SolutionFiles>(solutionFile);
                    solutionBlobResult.FileID = Guid.NewGuid();
                    solutionFileResult.FR_FileBlob_SolutionFiles = solutionBlobResult;
                    FR_FileInfo_ComposerPkg AddedFile = composerPackageRepository.Add(solutionFileResult);
                    // The response is mapped from the added entity before SaveChangesAsync runs.
                    SolutionFile Response = FRMap.mapper.Map<FR_FileInfo_ComposerPkg, SolutionFile>(AddedFile);
                    await composerPackageRepository.SaveChangesAsync();

                    // The audit entry is written after the save, so a save that throws leaves no
                    // audit record.
                    if (AuditLogger.IsAuditEnabled())
                    {
                        string newValues = GetSolutionFileAudit(AddedFile);
                        AuditLogger.Audit(solutionFile.ModifiedBy, EnumResourceType.ComposerSolution, solutionFile.ComposerPkgID,
                                          oldValues, newValues, string.Empty, EnumActivity.Update);
                    }

                    // Created marks a new row here. Callers can tell it apart from Successful,
                    // which the other methods return for reads and in-place updates.
                    serviceResponse.ResponseStatus = ResponseStatus.Created;
                    serviceResponse.Result = Response;
                    Logger.LogDebug("Solution saved");
                }
                else
                {
                    Logger.LogError("Solution with name {0} already exists");
                    serviceResponse.ResponseStatus = ResponseStatus.Failed;
                    serviceResponse.AddError("Solution_Name_Duplicate", "Solution with name {0} already exists");
                }
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Exception occured while saving solution async");
                throw ex;
            }
        }

        /// <summary>
        /// Builds the audit snapshot: an empty string for a missing row, otherwise JSON holding six
        /// fields (WorkflowType, FileID, FileName, State, Status, Version). The same shape is used
        /// for the before and after values, so the two can be compared.
        /// </summary>
        private string GetSolutionFileAudit(FR_FileInfo_ComposerPkg resultFile)
        {
            if (resultFile == null)
            {
                return string.Empty;
            }
            var fileInfo = new
            {
                WorkflowType = resultFile.WorkflowType,
                FileID = resultFile.FileID,
                FileName = resultFile.FileName,
                State = resultFile.State,
                Status = resultFile.Status,
                Version = resultFile.Version,
            };
            return JsonConvert.SerializeObject(fileInfo);
        }
        /// <summary>
        /// Update Solution File
        /// </summary>
        /// <param name="solutionFile"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<SolutionFile>> UpdateSolutionFileAsync(SolutionFile solutionFile, Guid SolutionId,
            bool SolStatusToProduction = false)
        {
            try
            {
                Logger.LogDebug("Entering");
                ServiceResponse<SolutionFile> serviceResponse = new ServiceResponse<SolutionFile>();
                // The row is found by ComposerPkgID within the teamspace, with no IsLatest filter.
                // This lets a caller reach an older version, which is then rejected below.
                FR_FileInfo_ComposerPkg ResultFile = await composerPackageRepository.GetSingle(x => x.TeamspaceID == solutionFile.TeamspaceID
                                                                                  && x.ComposerPkgID == SolutionId);
                string oldValues = string.Empty;
                if (ResultFile != null)
                {
                    Logger.LogInformation("Solution found for updating");
                    // The old snapshot is taken before any field of the tracked row changes.
                    // Taking it later would make the before and after values identical.
                    if (AuditLogger.IsAuditEnabled())
                    {
                        oldValues = GetSolutionFileAudit(ResultFile);
                    }
                    // Editing a row that is no longer the latest returns a conflict error and
                    // writes nothing. The caller has to fetch the current version first.
                    if (ResultFile.IsLatest == false)
                    {
                        Logger.LogError("User trying to modify older version. Conflict occurred");
                        serviceResponse.ResponseStatus = ResponseStatus.Failed;
                        serviceResponse.AddError("Solution_NOT_Updateable", "User trying to modify older version.Kindly take new version and try again");
                    }
                    else
                    {

                        // Draft solutions are edited in place with no version change. Any other
                        // status makes a new version row, so non-draft content is never
                        // overwritten.
                        if ((int?)ResultFile.Status == (int)SolutionStatus.Draft)
                        {
                            Logger.LogDebug("Overriding blob,solution was in draft status");
                            // A draft without a blob gets a new blob only when content is
                            // supplied. With no blob and no content, only the modified fields
                            // change.
                            if (ResultFile.FR_FileBlob_SolutionFiles == null)
                            {
                                if (solutionFile.FileContent != null)
                                {
                                    FR_FileBlob_SolutionFiles draftBlob = FRMap.mapper.Map<SolutionFile, FR_FileBlob_SolutionFiles>(solutionFile);
                                    draftBlob.FileID = Guid.NewGuid();
                                    ResultFile.FR_FileBlob_SolutionFiles = draftBlob;
                                }
                            }
                            else
                            {
                                // Content is stored as UTF-8 bytes. A null FileContent clears the
                                // existing blob's bytes rather than keeping them.
                                ResultFile.FR_FileBlob_SolutionFiles.FileContent = solutionFile.FileContent != null ? Encoding.UTF8.GetBytes(solutionFile.FileContent) : null;
                            }
                            ResultFile.ModifiedDate = DateTime.UtcNow;
                            ResultFile.ModifiedBy = solutionFile.ModifiedBy;
                            // The Draft to Production move happens in the same save as the content
                            // change, so the row is never stored with new content and the old
                            // status.
                            if (SolStatusToProduction)
                            {
                                ResultFile.Status = (short)SolutionStatus.Production;
                                Logger.LogDebug("Solution Status Updated successfully");
                            }
                            // The row came from the repository and is changed directly, so no
                            // Update call appears before this save.
                            await composerPackageRepository.SaveChangesAsync();

                            if (AuditLogger.IsAuditEnabled())
                            {
                                string newValues = GetSolutionFileAudit(ResultFile);
                                AuditLogger.Audit(ResultFile.ModifiedBy, EnumResourceType.ComposerSolution, ResultFile.ComposerPkgID,
                                                  oldValues, newValues, string.Empty, EnumActivity.Update);
                            }

                            Logger.LogDebug("Blob overwriting Completed for Draft solution");
                            SolutionFile Response = FRMap.mapper.Map<FR_FileInfo_ComposerPkg, SolutionFile>(ResultFile);
                            serviceResponse.ResponseStatus = ResponseStatus.Successful;
                            serviceResponse.Result = Response;
                        }
                        else
                        {
                            Logger.LogDebug("Creation of new version for released status Solution");
                            // The new row starts from the caller's SolutionFile. Its identity,
                            // creation data, file name, Excel solution and library are then taken
                            // from the existing row, so a new version cannot rename or move the
                            // solution.
                            FR_FileInfo_ComposerPkg solutionFileResult = FRMap.mapper.Map<SolutionFile, FR_FileInfo_ComposerPkg>(solutionFile);
                            FR_FileBlob_SolutionFiles solutionBlobResult = FRMap.mapper.Map<SolutionFile, FR_FileBlob_SolutionFiles>(solutionFile);
                            solutionFileResult.CreatedBy = ResultFile.CreatedBy;
                            solutionFileResult.CreatedDate = ResultFile.CreatedDate;
                            solutionFileResult.ModifiedDate = DateTime.UtcNow;
                            solutionFileResult.IsLatest = true;
                            solutionFileResult.Locked = false;
                            solutionFileResult.State = (short)EnumState.New;
                            // The version is one higher than the current row's. For example,
                            // version 4 becomes 5. Convert.ToInt16 throws when the result exceeds
                            // 32767, and that exception is logged and rethrown by the catch.
                            solutionFileResult.Version = Convert.ToInt16(ResultFile.Version + 1);
                            solutionFileResult.ComposerPkgID = Guid.NewGuid();
                            solutionFileResult.FileName = ResultFile.FileName;
                            solutionFileResult.ExcelSolutionId = ResultFile.ExcelSolutionId;
                            solutionFileResult.LibraryId = ResultFile.LibraryId;

                            // A blob is attached only when the mapped content is non-null, so a
                            // new version can be saved with no blob row.
                            if (solutionBlobResult.FileContent != null)
                            {
                                solutionBlobResult.FileID = Guid.NewGuid();
                                solutionFileResult.FR_FileBlob_SolutionFiles = solutionBlobResult;
                            }
                            FR_FileInfo_ComposerPkg AddedFile = composerPackageRepository.Add(solutionFileResult);

                            // The old row loses IsLatest in the same save that inserts the new
                            // one, which keeps a single latest row per solution once the save
                            // succeeds.
                            ResultFile.IsLatest = false; //Making older version as false
                            ResultFile.State = (short)EnumState.New;
                            // In this branch the production status and modifier are set on the
                            // newly added version, not on the previous row.
                            if (SolStatusToProduction)
                            {
                                solutionFileResult.ModifiedBy = solutionFile.ModifiedBy;
                                solutionFileResult.ModifiedDate = DateTime.UtcNow;
                                solutionFileResult.Status = (short)SolutionStatus.Production;
                                Logger.LogDebug("Solution Status Updated successfully");
                            }
                            // This single save commits both the new version and the old row's
                            // changes.
                            await composerPackageRepository.SaveChangesAsync();

                            if (AuditLogger.IsAuditEnabled())
                            {
                                // The audit entry uses the new row's ID and modifier, while the
                                // old values describe the previous version.
                                string newValues = GetSolutionFileAudit(AddedFile);
                                AuditLogger.Audit(AddedFile.ModifiedBy, EnumResourceType.ComposerSolution, AddedFile.ComposerPkgID,
                                                  oldValues, newValues, string.Empty, EnumActivity.Update);
                            }

                            SolutionFile Response = FRMap.mapper.Map<FR_FileInfo_ComposerPkg, SolutionFile>(AddedFile);
                            Logger.LogDebug("New version created");
                            // Created tells the caller that the returned SolutionFile is a new
                            // version with a new ComposerPkgID, not the ID it sent.
                            serviceResponse.ResponseStatus = ResponseStatus.Created;
                            serviceResponse.Result = Response;
                        }
                    }

                }
                else
                {
                    // An unknown SolutionId returns Failed, not NotFound as the read methods do.
                    Logger.LogError($"Solution with ID {SolutionId} does not exist");
                    serviceResponse.AddError("Solution_NOT_FOUND", $"Solution with ID {SolutionId} does not exist");
                    serviceResponse.ResponseStatus = ResponseStatus.Failed;
                }
                return serviceResponse;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Exception occured while updating solution");
                throw ex;
            }
        }

        /// <summary>
        /// Update Solution File Status
        /// </summary>
        /// <param name="solutionFile"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<SolutionFile>> UpdateSolutionFileStatusAsync(SolutionFile solutionFile, short solStatus)
        {
            // Sets the status of the latest version directly, without the draft or versioning
            // rules of UpdateSolutionFileAsync, and it has no try/catch.
            ServiceResponse<SolutionFile> serviceResponse = new ServiceResponse<SolutionFile>();
            Logger.LogDebug("Entering");
            FR_FileInfo_ComposerPkg ResultFile;
            // Uses the same matching as SaveSolutionFileAsync: Excel solutions also match on
            // library and Excel solution ID, while other types match on file name alone.
            if (solutionFile.WorkflowType == LibraryType.ExcelSolution)
                ResultFile = await composerPackageRepository.GetSingle(x => x.TeamspaceID == solutionFile.TeamspaceID
                                                                                  && x.FileName == solutionFile.FileName
                                                                                  && x.LibraryId == solutionFile.LibraryID
                                                                                  && x.ExcelSolutionId == solutionFile.ExcelSolutionID
                                                                                  && x.IsLatest == true);
            else
                ResultFile = await composerPackageRepository.GetSingle(x => x.TeamspaceID == solutionFile.TeamspaceID
                                                                                  && x.FileName == solutionFile.FileName
                                                                                  && x.IsLatest == true);
            if (ResultFile == null)
            {
                Logger.LogError($"Solution with name {solutionFile.FileName} does not exist");
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.AddError("Solution_NOT_FOUND", $"Solution with TeamSpace: {solutionFile.TeamspaceID}, " +
                $"LibraryId: {solutionFile.LibraryID} and solution name: {solutionFile.FileName} doesn't exists");
            }
            else
            {
                Logger.LogInformation("Solution found for updating not null");
                string oldValues = string.Empty;
                if (AuditLogger.IsAuditEnabled())
                {
                    // Taken before the status changes, so the audit records the previous status.
                    oldValues = GetSolutionFileAudit(ResultFile);
                }

                ResultFile.ModifiedBy = solutionFile.ModifiedBy;
                ResultFile.ModifiedDate = DateTime.UtcNow;
                ResultFile.Status = solStatus;
                // The entity is marked as updated explicitly and then saved.
                composerPackageRepository.Update(ResultFile);
                await composerPackageRepository.SaveChangesAsync();
                Logger.LogDebug("Solution Updated successfully");

                if (AuditLogger.IsAuditEnabled())
                {
                    string newValues = GetSolutionFileAudit(ResultFile);
                    AuditLogger.Audit(ResultFile.ModifiedBy, EnumResourceType.ComposerSolution, ResultFile.ComposerPkgID,
                                      oldValues, newValues, string.Empty, EnumActivity.Update);
                }

                // The response is mapped from the saved row, so it carries the new status and
                // modified fields.
                SolutionFile Response = FRMap.mapper.Map<FR_FileInfo_ComposerPkg, SolutionFile>(ResultFile);
                serviceResponse.ResponseStatus = ResponseStatus.Successful;
                serviceResponse.Result = Response;
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Get Latest Solution Files
        /// </summary>
        /// <param name="finxContext"></param>
        /// <param name="SolutionName"></param>
        /// <param name="LibraryId"></param>
        /// <param name="SolutionId"></param>
        /// <returns></returns>
        public ServiceResponse<SolutionFile> GetLatestSolutionFileAsync(FinxContext finxContext, string SolutionName, Guid? LibraryId, Guid? SolutionId)
        {
            // This overload filters on the library and Excel solution IDs only when at least one
            // of them holds a non-empty value.
            Logger.LogDebug("Entering");
            ServiceResponse<SolutionFile> serviceResponse = new ServiceResponse<SolutionFile>();
            SolutionFile Result = null;
            // For example, a call with a LibraryId and a null SolutionId takes the first branch,
            // so ExcelSolutionId is still compared against the null argument.
            if ((LibraryId != null && LibraryId != Guid.Empty) || (SolutionId != null && SolutionId != Guid.Empty))
            {
                // The query projects straight into SolutionFile, including the blob bytes and both
                // users' display names. It reads the async FirstOrDefault result synchronously
                // through .Result, so the call blocks until the query finishes.
                Result = composerPackageRepository.Get(x => x.TeamspaceID == finxContext.TeamspaceId
                                                    && x.FileName == SolutionName
                                                    && x.IsLatest == true
                                                    && x.ExcelSolutionId == SolutionId
                                                    && x.LibraryId == LibraryId)
                                                    .Select(x => new SolutionFile
                                                    {
                                                        ComposerPkgID = x.ComposerPkgID,
                                                        TeamspaceID = x.TeamspaceID,
                                                        TenantId = x.TenantId,
                                                        FileName = x.FileName,
                                                        Status = (SolutionStatus)x.Status,
                                                        State = (EnumState)x.State,
                                                        Version = x.Version,
                                                        CreatedBy = (Guid)x.CreatedBy,
                                                        CreatedDate = x.CreatedDate,
                                                        ModifiedBy = (Guid)x.ModifiedBy,
                                                        ModifiedDate = x.ModifiedDate,
                                                        IsLatest = x.IsLatest,
                                                        Locked = x.Locked,
                                                        FileContentByteArray = x.FR_FileBlob_SolutionFiles.FileContent,
                                                        CreatedByDisplayName = x.CreatedByUser.DisplayName,
                                                        ModifiedByDisplayName = x.ModifiedByUser.DisplayName,
                                                        SolutionID = x.ExcelSolutionId.Value //for Template Solution fetch
                                                    }).FirstOrDefaultAsync().Result;
            }
            else
            {
                // Without usable IDs, the latest row is matched by teamspace and file name alone,
                // and the first match is returned.
                Result = composerPackageRepository.Get(x => x.TeamspaceID == finxContext.TeamspaceId
                                                && x.FileName == SolutionName
                                                && x.IsLatest == true)
                                                .Select(x => new SolutionFile
                                                {
                                                    ComposerPkgID = x.ComposerPkgID,
                                                    TeamspaceID = x.TeamspaceID,
                                                    TenantId = x.TenantId,
                                                    FileName = x.FileName,
                                                    Status = (SolutionStatus)x.Status,
                                                    State = (EnumState)x.State,
                                                    Version = x.Version,
                                                    CreatedBy = (Guid)x.CreatedBy,
                                                    CreatedDate = x.CreatedDate,
                                                    ModifiedBy = (Guid)x.ModifiedBy,
                                                    ModifiedDate = x.ModifiedDate,
                                                    IsLatest = x.IsLatest,
                                                    Locked = x.Locked,
                                                    FileContentByteArray = x.FR_FileBlob_SolutionFiles.FileContent,
                                                    CreatedByDisplayName = x.CreatedByUser.DisplayName,
                                                    ModifiedByDisplayName = x.ModifiedByUser.DisplayName,
                                                    SolutionID = x.ExcelSolutionId.Value //for Template Solution fetch

                                                }).FirstOrDefaultAsync().Result;
            }
            // The blob bytes are decoded as UTF-8 into FileContent, the reverse of the encoding
            // used when content is written. A missing blob leaves FileContent null.
            if (Result != null)
            {
                Logger.LogInformation("Solution found.");
                Result.FileContent = Result.FileContentByteArray != null ? Encoding.UTF8.GetString(Result.FileContentByteArray) : null;
                serviceResponse.ResponseStatus = ResponseStatus.Successful;
                serviceResponse.Result = Result;
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            else
            {
                Logger.LogError($"Solution Name {SolutionName} does not exist");
                // A missing solution returns NotFound, while the write methods return Failed.
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("Solution_NOT_FOUND", $"Solution with TeamSpace: {SolutionName}, " +
                $"LibraryId: {LibraryId} and solution name: {SolutionName} doesn't exists");
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }

        }

        /// <summary>
        /// A shorter overload that never filters by library or Excel solution. It returns the first
        /// latest row with this name in the teamspace, using the same projection and decoding as
        /// the other overload.
        /// </summary>
        public ServiceResponse<SolutionFile> GetLatestSolutionFileAsync(FinxContext finxContext, string SolutionName)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<SolutionFile> serviceResponse = new ServiceResponse<SolutionFile>();
            SolutionFile Result = composerPackageRepository.Get(x => x.TeamspaceID == finxContext.TeamspaceId
                                                && x.FileName == SolutionName
                                                && x.IsLatest == true)
                                                .Select(x => new SolutionFile
                                                {
                                                    ComposerPkgID = x.ComposerPkgID,
                                                    TeamspaceID = x.TeamspaceID,
                                                    TenantId = x.TenantId,
                                                    FileName = x.FileName,
                                                    Status = (SolutionStatus)x.Status,
                                                    State = (EnumState)x.State,
                                                    Version = x.Version,
                                                    CreatedBy = (Guid)x.CreatedBy,
                                                    CreatedDate = x.CreatedDate,
                                                    ModifiedBy = (Guid)x.ModifiedBy,
                                                    ModifiedDate = x.ModifiedDate,
                                                    IsLatest = x.IsLatest,
                                                    Locked = x.Locked,
                                                    FileContentByteArray = x.FR_FileBlob_SolutionFiles.FileContent,
                                                    CreatedByDisplayName = x.CreatedByUser.DisplayName,
                                                    ModifiedByDisplayName = x.ModifiedByUser.DisplayName,
                                                    SolutionID = x.ExcelSolutionId.Value //for Template Solution fetch

                                                }).FirstOrDefaultAsync().Result;
            if (Result != null)
            {
                Logger.LogDebug("Result is not null");
                // Decodes the stored bytes as UTF-8, the same as the other overload. No blob gives
                // a null FileContent.
                Result.FileContent = Result.FileContentByteArray != null ? Encoding.UTF8.GetString(Result.FileContentByteArray) : null;
                serviceResponse.ResponseStatus = ResponseStatus.Successful;
                serviceResponse.Result = Result;
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            else
            {
                Logger.LogError($"Solution Name {SolutionName} does not exist");
                // A missing solution gives NotFound, not an exception, so callers must check
                // ResponseStatus before using Result.
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("Solution_NOT_FOUND", $"Solution with TeamSpace: {SolutionName}, " +
                $"LibraryId: {SolutionName} and solution name: {SolutionName} doesn't exists");
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
        }


    }
}
