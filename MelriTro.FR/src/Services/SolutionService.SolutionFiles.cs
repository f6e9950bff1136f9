/*
 * Reads and writes solution and script files for a library, scoped to the caller's tenant and
 * teamspace. Each public method wraps its outcome in a ServiceResponse whose status and error code
 * tell the caller what happened. SaveSolutionFileAsync checks for a name clash before handing off
 * to AddSolutiontAsync. UpdateSolutionFileAsync either overwrites a draft package in place or adds
 * a new version row, retiring the old one and, for form solutions, the linked script. It then
 * writes the resulting package ID into the script metadata, and stages changes on tracked entities
 * that are committed by one SaveChangesAsync per branch.
 */
namespace MelriTro.FR.Services
{
    using MelriTro.SharedInfra.IServices.FR;
    using Microsoft.Extensions.Logging;
    using MelriTro.DAL;
    using MelriTro.DAL.Entities;
    using MelriTro.SharedInfra;
    using MelriTro.SharedInfra.Constant;
    using MelriTro.SharedInfra.Models;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Threading.Tasks;

    public partial class SolutionService : ISolutionService
    {
        /// <summary>
        /// Returns a plain ServiceResponse rather than a Task, and hands the lookup to the
        /// repository's GetScriptById with the fixed argument "Rfq".
        /// </summary>
        public ServiceResponse<object> GetSolutionByIdAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId)
        {
            Logger.LogDebug("Entering");

            var response = new ServiceResponse<object>();

            // TenantId.Value and TeamspaceId.Value throw InvalidOperationException when the
            // context lacks either ID, before the repository is called.
            var result = iFileInfoScriptRepository.GetScriptById(finxContext.TenantId.Value, finxContext.TeamspaceId.Value, LibraryId, SolutionId,"Rfq");

            if (result != null)
            {
                response.ResponseStatus = ResponseStatus.RETRIEVED;
                // The result is boxed as object, so a caller has to know the repository's return
                // type to read it.
                response.Result = result as object;
                Logger.LogDebug("Solution File found.");
                Logger.LogDebug("Exiting");
                return response;
            }
            else
            {
                response.ResponseStatus = ResponseStatus.NOT_FOUND;
                response.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
                Logger.LogError("Script File does not exists");
                Logger.LogDebug("Exiting");
                return response;
            }
        }

        /// <summary>
        /// Looks up the one package with this ID in the caller's tenant, teamspace and library
        /// whose State is New. Every exception is caught and turned into SERVER_ERROR carrying the
        /// exception message, instead of propagating. That includes SingleOrDefaultAsync finding
        /// more than one match.
        /// </summary>
        public async Task<ServiceResponse<SolutionFile>> GetWorkflowBySolutionIdAsync(FinxContext finxContext, Guid LibraryId, Guid excelSolutionId)
        {
            try
            {
                Logger.LogDebug("Entering");
                var response = new ServiceResponse<SolutionFile>();

          
                // The Select runs inside the query, so only the listed fields and the raw blob
                // bytes are read, not the whole package entity.
                var result = await composerPackageRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceID == finxContext.TeamspaceId && x.LibraryId == LibraryId && x.ComposerPkgID == excelSolutionId && x.State == (short)SharedInfra.Enums.EnumState.New)
                       .Select(y => new SolutionFile
                       {
                           ComposerPkgID = y.ComposerPkgID,
                           FileContentByteArray = y.FR_FileBlob_SolutionFiles.FileContent,
                           ExcelSolutionID = y.ExcelSolutionId,
                           FileName = y.FileName,
                       }).SingleOrDefaultAsync();


                if (result != null)
                {
                    // The stored bytes are decoded as UTF-8 into FileContent; for example, bytes
                    // 0x41 0x42 become "AB". A package with no blob row projects a null array,
                    // GetString then throws, and the catch reports SERVER_ERROR.
                    result.FileContent = global::System.Text.Encoding.UTF8.GetString(result.FileContentByteArray);
                    response.ResponseStatus = ResponseStatus.RETRIEVED;
                    response.Result = result as SolutionFile;
                    Logger.LogDebug("Solution file found.");
                    Logger.LogDebug("Exiting");
                    return response;
                }
                else
                {
                    // No row matching all five conditions, including State New, gives NOT_FOUND
                    // with the Solution_NOT_FOUND code.
                    response.ResponseStatus = ResponseStatus.NOT_FOUND;
                    response.AddError("Solution_NOT_FOUND", "Solution File does not exists");
                    Logger.LogError("Solution File does not exists");
                    Logger.LogDebug("Exiting");
                    return response;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Exception occured");
                var response = new ServiceResponse<SolutionFile>();
                response.ResponseStatus = ResponseStatus.SERVER_ERROR;
                response.AddError("App_Error", ex.Message);
                return response;
            }

        }

        /// <summary>
        /// Any package in the same teamspace, tenant and library with the same FileName but a
        /// different ComposerPkgID counts as a clash. Saving a record under its own ID therefore
        /// does not conflict with itself. Exceptions are logged and rethrown rather than converted
        /// into a response.
        /// </summary>
        public async Task<ServiceResponse<SolutionFile>> SaveSolutionFileAsync(SolutionFile solutionFile)
        {
            try
            {
                Logger.LogDebug("Entering");
                var result = await composerPackageRepository.Get(g =>
            g.TeamspaceID == solutionFile.TeamspaceID &&
            g.TenantId == solutionFile.TenantId &&
            g.FileName == solutionFile.FileName &&
            g.FileName == solutionFile.FileName &&
            g.ComposerPkgID != solutionFile.ComposerPkgID &&
            g.LibraryId == solutionFile.LibraryID).FirstOrDefaultAsync();

                // A clash returns CONFLICT with no Result, and nothing is written.
                if (result != null)
                {
                    Logger.LogInformation("Solution File already exists in store.");
                    var response = new ServiceResponse<SolutionFile>();
                    response.AddError("Solution_ALREADY_IN_EXIST", "Solution File already exists in same teamspace and store. \n Please change the solution name to unque to perform this action.");
                    response.ResponseStatus = ResponseStatus.CONFLICT;
                    return response;
                }
                else
                {
                    // Only when no clash is found is the insert delegated; its response is
                    // returned unchanged.
                    var Response = await AddSolutiontAsync(solutionFile);
                    Logger.LogDebug("Exiting");
                    return Response;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Exception occured while saving Solution File.");
                throw ex;
            }
        }

        /// <summary>
        /// Finds the package whose ComposerPkgID equals SolutionId and refuses it unless it is the
        /// latest version. It then branches on Status: 0 is overwritten in place, and any other
        /// value produces a new version row.
        /// </summary>
        public async Task<ServiceResponse<SolutionFile>> UpdateSolutionFileAsync(SolutionFile solutionFile, Guid SolutionId)
        {
            try
            {
                Logger.LogDebug("Entering");
                var serviceResponse = new ServiceResponse<SolutionFile>();


                FR_FileInfo_ComposerPkg ResultFile;

                // Excel solutions must also match the ExcelSolutionID and LibraryID carried on
                // solutionFile. Every other workflow type is found by teamspace and package ID
                // alone.
                if (solutionFile.WorkflowType == LibraryType.ExcelSolution)
                {
                   ResultFile= await composerPackageRepository.GetSingle(x => x.TeamspaceID == solutionFile.TeamspaceID && x.ComposerPkgID == SolutionId && x.ExcelSolutionId == solutionFile.ExcelSolutionID && x.LibraryId == solutionFile.LibraryID);
                }
                else
                {
                   ResultFile= await composerPackageRepository.GetSingle(x => x.TeamspaceID == solutionFile.TeamspaceID && x.ComposerPkgID == SolutionId);
                }

               
              
                if (ResultFile != null)
                {
                    // Only the row marked IsLatest may change. An older version gets INVALID_DATA,
                    // and nothing is staged or saved.
                    if (!ResultFile.IsLatest)
                    {
                        Logger.LogDebug("Solution is not latest and cannot be updated");

                        serviceResponse.ResponseStatus = ResponseStatus.INVALID_DATA;
                        serviceResponse.AddError("Solution_NOT_Updateable", "You trying to modify older version of solution File. Kindly take new version and try again");
                    }
                    else
                    {
                        var Status = ResultFile.Status;

                        // In the Status 0 branch the existing row and blob are reused, so the
                        // package keeps its ID while Version rises by one, for example from 3 to
                        // 4. Convert.ToInt16 throws OverflowException if the incremented value
                        // passes 32767.
                        if (Status == 0)
                        {
                            Logger.LogError("Overriding blob,solution was in draft status");
                            // A draft with no blob row gets a new one. If
                            // FileContent is null, Encoding.GetBytes throws ArgumentNullException.
                            if (ResultFile.FR_FileBlob_SolutionFiles == null)
                                ResultFile.FR_FileBlob_SolutionFiles = new FR_FileBlob_SolutionFiles { FileID = Guid.NewGuid() };
                            ResultFile.FR_FileBlob_SolutionFiles.FileContent = global::System.Text.Encoding.UTF8.GetBytes(solutionFile.FileContent);
                            ResultFile.ModifiedDate = DateTime.UtcNow;
                            ResultFile.Version = Convert.ToInt16(ResultFile.Version + 1);
                            ResultFile.ModifiedBy = solutionFile.ModifiedBy;
                            await composerPackageRepository.SaveChangesAsync();
                            Logger.LogError("Blob overwriting Completed for Draft solution");

                            // The response is mapped from the tracked entity after saving, so it
                            // carries the new Version, ModifiedDate and ModifiedBy.
                            var Response = FRMap.mapper.Map<FR_FileInfo_ComposerPkg, SolutionFile>(ResultFile);

                            serviceResponse.ResponseStatus = ResponseStatus.RETRIEVED;
                            serviceResponse.Result = Response;
                        }
                        else
                        {

                            // Any Status other than 0 leaves the existing row's content untouched
                            // and builds a separate package row for the next version.
                            Logger.LogError("Creation of new version for released status Solution");
                            FR_FileInfo_ComposerPkg ComposerPackageRecord;
                            FR_FileBlob_SolutionFiles Blob;

                            // Mapping file to entities
                            ComposerPackageRecord = FRMap.mapper.Map<SolutionFile, FR_FileInfo_ComposerPkg>(solutionFile);
                            // The new package and its blob both start as mapper copies of
                            // solutionFile. The assignments below then take the creator, name,
                            // Excel solution, library and workflow type from the existing row, so
                            // an update cannot change them.
                            Blob = FRMap.mapper.Map<SolutionFile, FR_FileBlob_SolutionFiles>(solutionFile);

                            // Setting record for solution
                            ComposerPackageRecord.CreatedBy = ResultFile.CreatedBy;
                            ComposerPackageRecord.CreatedDate = ResultFile.CreatedDate;
                            ComposerPackageRecord.ModifiedDate = DateTime.UtcNow;
                            ComposerPackageRecord.IsLatest = true;
                            ComposerPackageRecord.Locked = false;
                            // The new version starts unlocked, in state 0 and marked latest, one
                            // version above the old row and under a fresh ComposerPkgID. For
                            // example, releasing version 4 yields version 5 under a new ID.
                            ComposerPackageRecord.State = (short)0;
                            ComposerPackageRecord.Version = Convert.ToInt16(ResultFile.Version + 1);
                            ComposerPackageRecord.ComposerPkgID = Guid.NewGuid();
                            ComposerPackageRecord.FileName = ResultFile.FileName;
                            ComposerPackageRecord.ExcelSolutionId = ResultFile.ExcelSolutionId;
                            ComposerPackageRecord.LibraryId = ResultFile.LibraryId;
                            ComposerPackageRecord.WorkflowType = ResultFile.WorkflowType;
                            // A blob row is attached only when the mapped content is not null;
                            // otherwise the new package is staged without one.
                            if (Blob.FileContent != null)
                            {
                                Blob.FileID = Guid.NewGuid();
                                ComposerPackageRecord.FR_FileBlob_SolutionFiles = Blob;
                            }

                            // The entity returned by Add supplies the ComposerPkgID used below,
                            // both for the script link and for the returned result.
                            var AddedFile = composerPackageRepository.Add(ComposerPackageRecord);
                            // The old row is retired here but is only written when
                            // SaveChangesAsync runs, after the SolutionFor10 step below.
                            ResultFile.IsLatest = false;
                            ResultFile.State = (short)0;

                            // Form solutions also get a new script version. The latest script
                            // whose ScriptId equals the new package's ExcelSolutionId is copied
                            // into a row one version higher, and the old script stops being
                            // latest.
                            if (solutionFile.WorkflowType == LibraryType.FormSolution)
                            {
                                var Script = await iFileInfoScriptRepository.Get(x => x.TenantId == solutionFile.TenantId && x.TeamspaceId == solutionFile.TeamspaceID && x.ScriptId == AddedFile.ExcelSolutionId && x.IsLatest == true).FirstOrDefaultAsync();

                                // With no such script the method returns UNPROCESSABLE_ENTITY
                                // before any SaveChangesAsync. The new package and the retired old
                                // row staged above are therefore not saved by this call, and the
                                // metadata step is skipped.
                                if (Script == null)
                                {
                                    Logger.LogError(string.Format("Script with id: {0} does not exist", solutionFile.ExcelSolutionID.ToString()));
                                    serviceResponse.ResponseStatus = ResponseStatus.UNPROCESSABLE_ENTITY;
                                    serviceResponse.AddError("Solution_NOT_FOUND", string.Format("Solution {0} does not exists", solutionFile.FileName));
                                    return serviceResponse;
                                }

                                var FormSolution = new FR_FileInfo_ScriptFiles();
                                FormSolution.TeamspaceId = Script.TeamspaceId;
                                FormSolution.ScriptId = Script.ScriptId;
                                // The script version is counted separately from the package
                                // version, so the two numbers can differ; for example, script
                                // version 7 becomes 8 while the package moves from 4 to 5.
                                FormSolution.Version = Convert.ToInt16(Script.Version + 1);
                                FormSolution.State = (short)0;
                                FormSolution.TenantId = Script.TenantId;
                                FormSolution.StoreId = Script.StoreId;
                                FormSolution.FileName = Script.FileName;
                                FormSolution.Description = Script.Description;
                                // Whatever the old script held, the new script row gets fixed
                                // values: ScriptType 3, Status 1, State 0, and every run and lock
                                // flag false. Tenant, store, name, description, creator, SSID and
                                // permission are carried over.
                                FormSolution.ScriptType = (byte)3;
                                FormSolution.CreatedBy = Script.CreatedBy;
                                FormSolution.CreatedDate = Script.CreatedDate;
                                // ModifiedBy comes from finxContext.LoggedInUserId here. The draft
                                // branch takes it from solutionFile instead.
                                FormSolution.ModifiedBy = finxContext.LoggedInUserId;
                                FormSolution.ModifiedDate = (DateTime?)DateTime.UtcNow;
                                FormSolution.Status = (byte)1;
                                FormSolution.IsLatest = true;
                                FormSolution.SSID = Script.SSID;
                                FormSolution.DefaultPermssion = Script.DefaultPermssion;

                                // The new script row points at the freshly generated ID of the
                                // package added above.
                                FormSolution.ComposerPkgID = AddedFile.ComposerPkgID;
                                FormSolution.Autorun = false;
                                FormSolution.SystemPost = false;
                                FormSolution.Runnable = false;
                                FormSolution.RunnerRequired = false;
                                FormSolution.Locked = false;

                                iFileInfoScriptRepository.Add(FormSolution);
                                Script.IsLatest = false;
                                // The old script is only marked for writing here, and the new row
                                // is only added.
                                iFileInfoScriptRepository.Update(Script);
                            }
                            // One SaveChangesAsync on the composer package repository commits
                            // the new package, the retired old row and any script changes
                            // together. This holds only if both repositories share one
                            // context, so it is not safe to reorder or split.
                            await composerPackageRepository.SaveChangesAsync();
                            // The result is mapped from the new package, so the caller receives
                            // its new ComposerPkgID with INSERTED rather than RETRIEVED.
                            var Response = FRMap.mapper.Map<FR_FileInfo_ComposerPkg, SolutionFile>(AddedFile);
                            Logger.LogDebug("New version created");
                            serviceResponse.ResponseStatus = ResponseStatus.INSERTED;
                            serviceResponse.Result = Response;
                        }
                    }
                    // This runs after the draft and released branches, not after the "not
                    // latest" rejection, which leaves no result. The result is the saved package,
                    // so its ComposerPkgID is the new ID when a new version was just created.
                    // The returned response from the metadata update is not checked.
                    if (serviceResponse.Result != null && ResultFile.ExcelSolutionId != null)
                    {
                        // The dictionary holds a single key, ComposerPkgID, whose value is the
                        // result's ID as text.
                        Dictionary<string, string> metaData = new Dictionary<string, string>();
                        ServiceResponse<bool> response = new ServiceResponse<bool>();
                        metaData.Add("ComposerPkgID", serviceResponse.Result.ComposerPkgID.ToString());
                        // The metadata is keyed by the existing row's LibraryId and
                        // ExcelSolutionId, which the released branch copies unchanged onto the new
                        // package.
                        response = await UpdateScriptFileMetadata((Guid)ResultFile.LibraryId, (Guid)ResultFile.ExcelSolutionId, metaData);
                        Logger.LogDebug("Updated Script File Metadata");
                    }
                }
                else
                {
                    // A missing package gives INVALID_DATA rather than NOT_FOUND, though the error
                    // code is Solution_NOT_FOUND and the message names solutionFile.FileName.
                    Logger.LogError($"Solution with ID {SolutionId} does not exist.");
                    serviceResponse.AddError("Solution_NOT_FOUND", string.Format("Solution {0} does not exists", solutionFile.FileName));
                    serviceResponse.ResponseStatus = ResponseStatus.INVALID_DATA;
                }


                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            catch (Exception ex)
            {
                // Callers see the exception itself rather than a SERVER_ERROR response. Changes
                // already staged on the context are not undone here.
                Logger.LogError(ex, $"Exception occured while Updating Solution File.");
                throw ex;
            }
        }

        /// <summary>
        /// Returns one file attached to a solution's script, as a ScriptBlob holding its Id and
        /// stored content.
        /// </summary>
        public async Task<ServiceResponse<object>> GetInternalScriptFileByIdAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid ScriptFileId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<object>();
           
            // The script must be the latest version in state 0 for this tenant, teamspace and
            // library. When no script matches, FirstOrDefaultAsync returns null, and
            // the ?? fallback turns that into an empty list, giving NOT_FOUND.
            var result = ((await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == LibraryId && x.ScriptId == SolutionId && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active).Select(y => y.ScriptFiles.Select(b => new ScriptBlob { Id = b.Id, FileContent = b.FR_FileBlob_ScriptFiles.FileContent }).Where(z => z.Id == ScriptFileId)).FirstOrDefaultAsync()) ?? Enumerable.Empty<ScriptBlob>()).ToList();
            // A match yields a one-item list. SingleOrDefault would throw if the script held two
            // files with the same Id.
            if (result.Count > 0)
            {
                serviceResponse.ResponseStatus = ResponseStatus.RETRIEVED;
                serviceResponse.Result = result.SingleOrDefault();
                Logger.LogDebug("Intenal Script File GetByID done");
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            else
            {

                // NOT_FOUND covers both a missing or inactive script and a script that has no file
                // with ScriptFileId.
                serviceResponse.ResponseStatus = ResponseStatus.NOT_FOUND;
                serviceResponse.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
        }

        /// <summary>
        /// Returns a plain ServiceResponse rather than a Task and looks the script up by tenant,
        /// teamspace, library and ScriptFileId. TenantId.Value and TeamspaceId.Value throw when
        /// either is missing.
        /// </summary>
        public ServiceResponse<object> GetScriptWithInfoOnlyAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid ScriptFileId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<object>();

            var result = iFileInfoScriptRepository.GetScriptWithInfoOnly(finxContext.TenantId.Value, finxContext.TeamspaceId.Value, LibraryId, ScriptFileId);

            // The repository's result is boxed as object on success; null becomes NOT_FOUND with
            // the ScriptFile_NOT_FOUND code.
            if (result != null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.RETRIEVED;
                serviceResponse.Result = result as object;
                Logger.LogDebug("Intenal Script File Info done");
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            else
            {

                serviceResponse.ResponseStatus = ResponseStatus.NOT_FOUND;
                serviceResponse.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
                Logger.LogError("Script File does not exists");
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
        }

        /// <summary>
        /// Finds a script by its name within a library identified by name rather than by ID, for
        /// the caller's tenant and teamspace.
        /// </summary>
        public ServiceResponse<object> GetScriptByName(FinxContext finxContext, string scriptName, string libraryName)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<object>();

            var result = iFileInfoScriptRepository.GetScriptByName(finxContext.TenantId.Value, finxContext.TeamspaceId.Value, scriptName, libraryName);

            // A null from the repository becomes NOT_FOUND; otherwise its value is returned boxed
            // as object.
            if (result != null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.RETRIEVED;
                serviceResponse.Result = result as object;
                Logger.LogDebug("Successfully fetched the Script By Name.");
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            else
            {

                serviceResponse.ResponseStatus = ResponseStatus.NOT_FOUND;
                serviceResponse.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
                Logger.LogError("Script File does not exists");
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
        }

        /// <summary>
        /// Works in two steps. First it counts the latest active scripts for this tenant,
        /// teamspace, library and SolutionId that own an input file with InputFileId; the file
        /// itself is fetched only when that count is above zero.
        /// </summary>
        public async Task<ServiceResponse<object>> GetSolutionInputfile(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid InputFileId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<object>();

            // CountAsync runs the whole filter, including the nested input-file check, as one
            // query and loads no rows.
            var result = await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == LibraryId && x.ScriptId == SolutionId && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active && x.FR_FileInfo_InputFiles.Where(z => z.InputFileID == InputFileId).Count() > 0).CountAsync();
            if (result > 0)
            {
                // This fetch is keyed only by InputFileId. It depends on the count above to keep
                // the result tied to the requested solution and scope.
                var response = await iFileInfoScriptRepository.GetSolutionInputfile(InputFileId);
                serviceResponse.ResponseStatus = ResponseStatus.RETRIEVED;
                serviceResponse.Result = response;
                Logger.LogDebug("Succesfully retrieved Input File for solution");
                Logger.LogDebug("Exiting");
                return serviceResponse;

            }
            else
            {

                // NOT_FOUND here covers a missing solution, an inactive or older version, and an
                // input file that belongs to another solution.
                serviceResponse.ResponseStatus = ResponseStatus.NOT_FOUND;
                serviceResponse.AddError("InputFile_NotFound", "Input Files not found for the solution");
                Logger.LogError("Input Files not found for the solution");
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
        }
    }
}
