/*
 * Creates a new solution package record unless a latest record with the same file name already
 * exists, and returns the outcome in a ServiceResponse. When WorkflowType is 11 the lookup also
 * matches ExcelSolutionId and LibraryId; for any other type it matches teamspace and file name
 * only. On a miss it fills in defaults and maps the input to a package entity with an attached
 * blob entity. It then adds that entity and, depending on the workflow, creates a linked script
 * file, updates an existing script's metadata, or just saves. The response is CREATED, DUPLICATE,
 * or NOT_FOUND when the target library is missing.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices.FR;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra.Models;
using FileInfo = System.IO.FileInfo;

namespace MelriTro.FR.Services
{
    public partial class SolutionService : ISolutionService
    {
        public async Task<ServiceResponse<SolutionFile>> SaveSolutionInfo(SolutionFilePut solutionFile)
        {
            try
            {
                Logger.LogDebug("Entering");
                FR_FileInfo_ComposerPkg fileInfoResult = null;
                SolutionFile solutionFileInfo = null;
                var response = new ServiceResponse<SolutionFile>();
                // For types other than 11, including 10, any latest record in the teamspace with
                // this file name blocks creation, whichever library it belongs to.
                if (solutionFile.WorkflowType == (LibraryType)11)
                {
                    Logger.LogDebug("Workflow Type is Excel Solution");
                    fileInfoResult = await composerPackageRepository.GetSingle(x => x.TeamspaceID == solutionFile.TeamspaceID
                    && x.ExcelSolutionId == solutionFile.ExcelSolutionID
                    && x.LibraryId == solutionFile.LibraryID
                    && x.FileName == solutionFile.FileName
                    && x.IsLatest == true);
                }
                else
                {
                    Logger.LogDebug("Workflow Type is Form Solution");
                    fileInfoResult = await composerPackageRepository.GetSingle(x => x.TeamspaceID == solutionFile.TeamspaceID
                        && x.FileName == solutionFile.FileName
                        && x.IsLatest == true);
                }
                // A null result means nothing matched, so a new record is built; otherwise the
                // request takes the DUPLICATE path and nothing is written.
                if (fileInfoResult == null)
                {
                    Logger.LogInformation($"Result File is null");
                    // ModifiedBy and ModifiedDate copy the creation values, so a new record starts
                    // with identical created and modified stamps.
                    solutionFile.CreatedDate = DateTime.UtcNow;
                    solutionFile.ModifiedBy = solutionFile.CreatedBy;
                    solutionFile.ModifiedDate = solutionFile.CreatedDate;
                    // The new ComposerPkgID is set before mapping and is reused below to link the
                    // script file (93) or pushed to an existing script (110).
                    solutionFile.ComposerPkgID = Guid.NewGuid();
                    solutionFile.IsLatest = !solutionFile.IsLatest || solutionFile.IsLatest;
                    // A version of 0 becomes 1, while any non-zero value is kept: 0 gives 1, 3
                    // stays 3.
                    solutionFile.Version = solutionFile.Version == 0 ? (short)1 : solutionFile.Version;
                    solutionFile.Locked = false;
                    solutionFile.State = EnumState.Temp;
                    var finxEntity = FRMap.mapper.Map<SolutionFile, FR_FileInfo_ComposerPkg>(solutionFile);
                    var blobModel = FRMap.mapper.Map<SolutionFile, FR_FileBlob_SolutionFiles>(solutionFile);
                    // The blob gets its own FileID and is attached as a property of the package
                    // entity rather than added through a repository of its own.
                    blobModel.FileID = Guid.NewGuid();
                    finxEntity.FR_FileBlob_SolutionFiles = blobModel;
                    // The entity returned by Add is kept because the type 10 branch sets its
                    // ExcelSolutionId before saving.
                    var fileInfo = composerPackageRepository.Add(finxEntity);
                    // Mapped here so the response carries a result on every path; the type 10
                    // branch maps again after its change.
                    solutionFileInfo = FRMap.mapper.Map<FR_FileInfo_ComposerPkg, SolutionFile>(fileInfo);
                    if (solutionFile.WorkflowType == (LibraryType)10)
                    {
                        Logger.LogDebug("Workflow Type is Form Solution");
                       // The library must belong to the context's tenant and teamspace, match
                       // LibraryID and have State 0.
                       var library = await libraryRepository.Get(x => (x.TenantId == finxContext.TenantId) && (x.TeamspaceId == finxContext.TeamspaceId) && (x.id == solutionFile.LibraryID) && (x.State == (int?)0)).FirstOrDefaultAsync();
                        if (library == null)
                        {
                            Logger.LogError($"Library with id: {solutionFile.LibraryID.ToString()} does not exist", new object[0]);
                            // This early return happens before any SaveChangesAsync call in this
                            // method.
                            response.ResponseStatus = ResponseStatus.NOT_FOUND;
                            response.AddError("Library_NOT_FOUND", "Unable to find Library with given ID");
                            return response;
                        }
                        Logger.LogDebug($"Library with id: {solutionFile.LibraryID.ToString()} does not exist");
                        // The new script file sits in the library (StoreId), takes the library's
                        // ChildSSID, points back through ComposerPkgID, and its audit fields use
                        // the logged-in user rather than solutionFile.CreatedBy.
                        var scriptFile = new FR_FileInfo_ScriptFiles();
                        scriptFile.TeamspaceId = solutionFile.TeamspaceID;
                        scriptFile.ScriptId = Guid.NewGuid();
                        scriptFile.Version = 1;
                        scriptFile.State = 0;
                        scriptFile.TenantId = solutionFile.TenantId;
                        scriptFile.StoreId = solutionFile.LibraryID.Value;
                        scriptFile.FileName = solutionFile.FileName;
                        scriptFile.Description = solutionFile.FileName;
                        scriptFile.ScriptType = 3;
                        scriptFile.CreatedBy = finxContext.LoggedInUserId;
                        scriptFile.CreatedDate = DateTime.UtcNow;
                        scriptFile.ModifiedBy = finxContext.LoggedInUserId;
                        scriptFile.ModifiedDate = DateTime.UtcNow;
                        scriptFile.Status = 1;
                        scriptFile.IsLatest = true;
                        scriptFile.SSID = library.ChildSSID;
                        scriptFile.DefaultPermssion = true;
                        scriptFile.ComposerPkgID = solutionFile.ComposerPkgID;
                        scriptFile.Autorun = false;
                        scriptFile.SystemPost = false;
                        scriptFile.Runnable = false;
                        scriptFile.RunnerRequired = false;
                        scriptFile.Locked = false;
                        iFileInfoScriptRepository.Add(scriptFile);
                        // Setting the package's ExcelSolutionId to the new ScriptId links the two
                        // records in both directions, and SaveChangesAsync is called once after
                        // both are set.
                        fileInfo.ExcelSolutionId = scriptFile.ScriptId;
                        await composerPackageRepository.SaveChangesAsync();
                        solutionFileInfo = FRMap.mapper.Map<FR_FileInfo_ComposerPkg, SolutionFile>(fileInfo);
                       
                    }
                    else if (solutionFile.ExcelSolutionID.HasValue)
                    {
                        Logger.LogDebug("Solution File Excel Solution Id exists.");
                        Dictionary<string, string> fileInfoChanges = new Dictionary<string, string>();
                        ServiceResponse<bool> result = new ServiceResponse<bool>();
                        fileInfoChanges.Add("ComposerPkgID", solutionFile.ComposerPkgID.ToString());
                        result = await UpdateScriptFileMetadata(solutionFile.LibraryID.Value, solutionFile.ExcelSolutionID.Value, fileInfoChanges);
                        fileInfoChanges = null;
                        result = null;
                    }
                    else
                    {
                        // With no script to create or update, only the package save remains.
                        await composerPackageRepository.SaveChangesAsync();
                    }
                    
                    response.ResponseStatus = ResponseStatus.CREATED;
                    response.Result = solutionFileInfo;
                    Logger.LogDebug("Solution has been saved successfully");
                    finxEntity = null;
                    blobModel = null;
                    fileInfo = null;
                }
                else
                {
                    Logger.LogError($"Solution Name{solutionFile.FileName}already exists");
                    response.ResponseStatus = ResponseStatus.DUPLICATE;
                    response.AddError("Solution_Name_Duplicate", $"Solution with name {solutionFile.FileName} already exists");
                }
                Logger.LogDebug("Exiting");
                return response;
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so callers still see the failure.
                Logger.LogError(ex, "Exception occured while saving solution file ");
                throw ex;
            }
        }
    }
}
