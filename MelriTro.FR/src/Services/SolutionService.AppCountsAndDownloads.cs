/*
 * Part of SolutionService that reads solution data through iFileInfoScriptRepository, scoped to
 * the tenant and teamspace in FinxContext and, for the list methods, to the logged-in user. The
 * list methods return one row per solution, either by grouping repository rows and counting them
 * or by copying counts the repository already computed. The download methods find a single file by
 * name inside one solution and wrap it in a ServiceResponse, with Success or Failed plus an error
 * code. The two grouped lists stay IQueryable, so their query runs when the caller enumerates the
 * result, not inside the method.
 */
#nullable disable
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;

namespace MelriTro.FR.Services
{
    public partial class SolutionService : ISolutionService
    {
        /// <summary>
        /// TenantId, TeamspaceId and LoggedInUserId must all have values, or reading .Value throws.
        /// Rows are grouped by solution, library and favorite flag, and TaskCount is the size of
        /// each group. For example, three rows for solution A in library L with isFavorite false
        /// give one model with TaskCount 3. If the same solution appears with different isFavorite
        /// values, it yields two entries.
        /// </summary>
        public ServiceResponse<IQueryable<AppSolutionsWithTaskCountModel>> GetAppSolutionswithTaskCount(FinxContext finxContext)
        {
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<IQueryable<AppSolutionsWithTaskCountModel>>();
            var solutions = iFileInfoScriptRepository.GetAppSolutionswithTaskCount(x => x.TenantId == finxContext.TenantId.Value
                && x.TeamspaceId == finxContext.TeamspaceId.Value
                && x.ActorUserId == finxContext.LoggedInUserId.Value).GroupBy(assign => new { assign.SolutionId, assign.SolutionName, assign.LibraryId, assign.LibraryName, assign.isFavorite }).Select(x => new AppSolutionsWithTaskCountModel()
                {
                    SolutionId = x.Key.SolutionId,
                    LibraryId = x.Key.LibraryId,
                    SolutionName = x.Key.SolutionName,
                    TaskCount = x.Count(),
                    LibraryName = x.Key.LibraryName,
                    IsFavorite = x.Key.isFavorite
                });
            response.Result = solutions;
            response.ResponseStatus = ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Filters on UserId rather than ActorUserId and keeps only ProcessDataItemType 4 or 10,
        /// then groups the same way as the task count. ProcessCount is the number of matching rows
        /// per solution, library and favorite key.
        /// </summary>
        public ServiceResponse<IQueryable<AppSolutionsWithProcessCountModel>> GetAppSolutionswithProcessCount(FinxContext finxContext)
        {
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<IQueryable<AppSolutionsWithProcessCountModel>>();
            var solutions = iFileInfoScriptRepository.GetAppSolutionswithProcessCount(x => x.TenantId == finxContext.TenantId.Value
                && x.TeamspaceId == finxContext.TeamspaceId.Value
                && x.UserId == finxContext.LoggedInUserId.Value
                && (x.ProcessDataItemType == 4 || x.ProcessDataItemType == 10))
                .GroupBy(assign => new { assign.SolutionId, assign.SolutionName, assign.LibraryId, assign.LibraryName, assign.isFavorite }).Select(x => new AppSolutionsWithProcessCountModel()
                {
                    SolutionId = x.Key.SolutionId,
                    LibraryId = x.Key.LibraryId,
                    SolutionName = x.Key.SolutionName,
                    ProcessCount = x.Count(),
                    LibraryName = x.Key.LibraryName,
                    isFavorite = x.Key.isFavorite
                });
            response.Result = solutions;
            response.ResponseStatus = ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return response;
        }
        /// <summary>
        /// The counts arrive already computed from the repository, which takes user, teamspace and
        /// tenant in that order. The Select only copies fields, and AsQueryable makes the
        /// projection fit the IQueryable result type.
        /// </summary>
        public ServiceResponse<IQueryable<AppSolutionsWithTaskCountandProcessTypeModel>> GetAppSolutionswithTaskCountV2(FinxContext finxContext)
        {
            Logger.LogDebug("Entering");


            var response = new ServiceResponse<IQueryable<AppSolutionsWithTaskCountandProcessTypeModel>>();
            var AppSolutionsWithTaskCount = iFileInfoScriptRepository.GetAppSolutionswithTaskCountV2(finxContext.LoggedInUserId.Value, finxContext.TeamspaceId.Value, finxContext.TenantId.Value);
            IQueryable<AppSolutionsWithTaskCountandProcessTypeModel> Solutions = AppSolutionsWithTaskCount.Select(x => new AppSolutionsWithTaskCountandProcessTypeModel()
            {
                SolutionId = x.SolutionId,
                LibraryId = x.LibraryId,
                SolutionName = x.SolutionName,
                TaskCount = x.TaskCount,
                LibraryName = x.LibraryName,
                LibraryType = x.LibraryType,
                ProcessDataItemType = x.ProcessDataItemType
            }).AsQueryable();
            response.Result = Solutions;
            response.ResponseStatus = ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return response;
        }
        /// <summary>
        /// The filters string goes to the repository unchanged. ToList materializes the rows here,
        /// so the caller gets a finished list instead of a deferred query.
        /// </summary>
        public async Task<ServiceResponse<List<AppSolutionsWithDataItemCountModel>>> GetAppSolutionswithDataItemCount(FinxContext finxContext, string filters)
        {
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<List<AppSolutionsWithDataItemCountModel>>();
            var AppSolutionsWithTaskandProcessCount = await iFileInfoScriptRepository.GetAppSolutionswithDataItemCount(finxContext.LoggedInUserId.Value, finxContext.TeamspaceId.Value, finxContext.TenantId.Value, filters);
            List<AppSolutionsWithDataItemCountModel> Solutions = AppSolutionsWithTaskandProcessCount.Select(x => new AppSolutionsWithDataItemCountModel()
            {
                LibraryName = x.LibraryName,
                SolutionId = x.SolutionId,
                LibraryId = x.LibraryId,
                SolutionName = x.SolutionName,
                ProcessCount = x.ProcessCount,
                Favorite = x.Favorite,
                LibraryType = x.LibraryType
            }).ToList();
            response.Result = Solutions;
            response.ResponseStatus = ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return response;
        }
        public async Task<ServiceResponse<object>> DownloadScriptFile(FinxContext finxContext, Guid LibraryId, Guid SolutionId, DownloadFile ScriptFile)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<object>();
            // The record must match library (StoreId), solution (ScriptId), caller scope, IsLatest
            // and Active state. FirstOrDefaultAsync takes the files of the first such record whose
            // FileName matches. When no record matches it returns null, and the ?? turns that into
            // an empty sequence so the Count check below works.
            var result = ((await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == LibraryId && x.ScriptId == SolutionId && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active).Select(y => y.ScriptFiles.Where(z => z.FileName == ScriptFile.FileName).Select(b => new ScriptBlob() { Id = b.Id, FileContent = b.FR_FileBlob_ScriptFiles.FileContent })).FirstOrDefaultAsync()) ?? Enumerable.Empty<ScriptBlob>()).ToList();
            // A record can exist with no file of that name, which gives an empty list and the
            // Failed branch, the same as no record at all.
            if (result.Count > 0)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                // SingleOrDefault throws if the record holds more than one file with the requested
                // name, so file names are expected to be unique within a solution's script files.
                serviceResponse.Result = result.SingleOrDefault();
                Logger.LogDebug("Intenal Script File Get be name found");
            }
            else
            {
                // Only the error code and message are set here; Result stays at its default.
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");

            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
        //Getting Singlefile Solution Supporting Document
        public async Task<ServiceResponse<object>> DownloadSupportingDocument(FinxContext finxContext, Guid LibraryId, Guid SolutionId, DownloadFile SupportingDocument)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<object>();
            object response = null;
            // The repository lookup below takes only SolutionId and the file name, so this Any
            // check is what restricts the download to a solution inside the caller's tenant and
            // teamspace.
            bool solutionInScope = await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId &&
                                                              x.TeamspaceId == finxContext.TeamspaceId &&
                                                              x.ScriptId == SolutionId).AnyAsync();
            if (solutionInScope)
            {
                response = await iFileInfoScriptRepository.GetSolutionSupportingDocument(SolutionId, SupportingDocument.FileName);
            }
            // response is null either when the solution is out of scope or when the repository
            // found no document, and both cases produce the same error.
            if (response != null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = response;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                // The message names the teamspace, the requested file name and the solution id, so
                // a failed request can be traced from the error alone.
                serviceResponse.AddError("SupportingDocument_NOT_FOUND", $"Supporting File with TeamSpace: {finxContext.TeamspaceId}, FileId: {SupportingDocument.FileName} and SolutionId: {SolutionId} doesn't exist");
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
        public async Task<ServiceResponse<object>> DownloadInputFile(FinxContext finxContext, Guid LibraryId, Guid SolutionId, DownloadFile InputFile)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<object>();
            // Follows the same lookup as the script download but reads the record's input files. A
            // null FileID becomes Guid.Empty in the returned ScriptBlob.
            var result = ((await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId &&
                                                              x.TeamspaceId == finxContext.TeamspaceId &&
                                                              x.StoreId == LibraryId &&
                                                              x.ScriptId == SolutionId &&
                                                              x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active)
                                                        .Select(y => y.FR_FileInfo_InputFiles.Where(z => z.FileName == InputFile.FileName)
                                                        .Select(b => new ScriptBlob() { Id = b.FileID ?? Guid.Empty, FileContent = b.FR_FileBlob_InputFiles.FileContent }))
                                                        .FirstOrDefaultAsync()) ?? Enumerable.Empty<ScriptBlob>()).ToList();
            // An empty list means either no latest active record for this library and solution or
            // no input file with that name.
            if (result.Count > 0)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                // As with script files, two input files sharing the name would make
                // SingleOrDefault throw.
                serviceResponse.Result = result.SingleOrDefault();
                Logger.LogDebug("Succesfully retrieved Input File for solution");
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.AddError("InputFile_NotFound", "Input Files not found for the solution");
                // A missing input file is also logged at error level, in addition to the error
                // added to the response.
                Logger.LogError("Input Files not found for the solution");
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
    }
}
