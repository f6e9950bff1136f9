/*
 * Two data-file operations. UpdateDataFileMetadata finds the current tenant's and teamspace's
 * latest active data file that has not moved to completed. For system updates only, it sets the
 * file's status from metaData["Status"], stamps the modifier, picks a runner for approved files
 * and saves. ReSubmitSync decodes base64 supporting blobs from the JSON into a map keyed by FileId
 * and passes them to ProcessDataFile when the JSON holds a DataFile entry. Failures are logged and
 * rethrown.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Data.Entity;
using AutoMapper.QueryableExtensions;
using MelriTro.DAL;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using MelriTro.Auth;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.DAL.Entities;
using MelriTro.FR.Constant;
using System.Runtime;
using MelriTro.SharedInfra.Models;

namespace MelriTro.FR.Services
{
    public partial class NewDataItemService : INewDataItemService
    {
        public async Task<ServiceResponse<bool>> UpdateDataFileMetadata(Guid StoreId, Guid DataFileID, Dictionary<string, string> metaData, bool IsSystemUpdate)
        {
            Logger.LogDebug("Entering");

            ServiceResponse<bool> response = new ServiceResponse<bool>();

            // All filters must match. A file that is not the latest version, is inactive, has
            // moved to completed, or belongs to another store, tenant or teamspace is treated as
            // missing.
            FR_FileInfo_DataFiles ScriptFile = await fileInfoDataFileRepository.GetSingle(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.IsLatest == true && x.StoreId == StoreId && x.DataFileID == DataFileID && x.MovedToCompleted == false && x.State == (int)DAL.Entities.Constants.State.Active);

            if (ScriptFile != null)
            {
                // Without IsSystemUpdate nothing is changed or saved.
                if (IsSystemUpdate)
                {
                    // Parsing ignores case, so "approved" and "Approved" give the same status. A
                    // missing "Status" key or a value that is not a DataFileStatus member throws
                    // here.
                    var status = (DataFileStatus)Enum.Parse(typeof(DataFileStatus), metaData["Status"], true);

                    ScriptFile.Status = (byte)status;
                    ScriptFile.ModifiedBy = finxContext.LoggedInUserId;
                    ScriptFile.ModifiedDate = DateTime.UtcNow;
                    // The runner depends on the review process. For "One Step" the reviewer runs
                    // the file; for "Separately" and "No Data Review Process" the creator does.
                    // Any other process text leaves RunnerId unchanged.
                    if (ScriptFile.Status == (byte)Constant.DataFileStatus.Approved)
                    {
                        if (string.Equals(ScriptFile.DataReviewProcess, "Review And Post - One Step", StringComparison.InvariantCultureIgnoreCase)) { ScriptFile.RunnerId = ScriptFile.ReviewerId; }
                        else if (string.Equals(ScriptFile.DataReviewProcess, "Review And Post – Separately", StringComparison.InvariantCultureIgnoreCase)) { ScriptFile.RunnerId = ScriptFile.CreatedBy; }
                        else if (string.Equals(ScriptFile.DataReviewProcess, "No Data Review Process", StringComparison.InvariantCultureIgnoreCase)) { ScriptFile.RunnerId = ScriptFile.CreatedBy; }
                    }
                    fileInfoDataFileRepository.Update(ScriptFile);
                    await fileInfoDataFileRepository.SaveChangesAsync();

                    response.ResponseStatus = ResponseStatus.SUCCESS;
                    response.Result = true;

                    Logger.LogDebug("Exiting");
                    return response;
                }
                else
                {
                    // The response is returned as constructed, with neither ResponseStatus nor
                    // Result set by this method.
                    Logger.LogDebug("Exiting");
                    return response;
                }
            }
            else
            {
                // Result is not set here, so callers should check ResponseStatus to tell a missing
                // file apart.
                response.ResponseStatus = ResponseStatus.NOT_FOUND;
                response.AddError("ScriptFile_NOT_FOUND", $"ScriptFile with TeamSpace: {finxContext.TeamspaceId}, StoreId: {StoreId} and ScriptId: {DataFileID} doesn't exist");
                Logger.LogDebug("Exiting");
                return response;
            }

        }
        public async Task<ServiceResponse<bool>> ReSubmitSync(FinxContext finxContext, bool triggerWF, JObject JsonObj, Guid LibraryId, Guid SolutionId, Guid ItemId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<bool> response = new ServiceResponse<bool>();

            try
            {
                // Create a Dictionary
                var FileDictionary = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
                //----------- Supporting Blobs-----------
                if (JsonObj.ContainsKey("FileContents"))
                {
                    var FileContents = JsonObj["FileContents"];
                    foreach (var item in FileContents)
                    {
                        if (item["FileId"] != null && item["FileBlob"] != null)
                        {
                            // Keys compare ignoring case, so two entries whose FileIds differ only
                            // in case are duplicates. A duplicate key makes Add throw, and so does
                            // a blob that is not valid base64. The general catch below handles
                            // both.
                            FileDictionary.Add(item["FileId"].ToString(), Convert.FromBase64String(item["FileBlob"].ToString()));
                        }
                    }
                }
                //------- Supporting Blobs END -------------

                if (JsonObj != null && JsonObj["DataFile"] != null && JsonObj["DataFile"].FirstOrDefault() != null)
                {
                    // The blob map and triggerWF are passed through unchanged, so ProcessDataFile
                    // decides how blobs are used and whether a workflow starts.
                    await ProcessDataFile(finxContext, LibraryId, SolutionId, ItemId, JsonObj, FileDictionary, triggerWF);

                }

                FileDictionary = null;
            }
            catch (FinxException fx)
            {
                response.ResponseStatus = ResponseStatus.EXCEPTION;
                response.Result = false;
                // The exception's own error list replaces the response's errors, and each entry is
                // logged with its code.
                response.Errors = fx.Errors;
                foreach (var item in fx.Errors)
                    Logger.LogError(item.ErrorCode, item.Message);
                // Both catch blocks rethrow, so the response filled in there never reaches the
                // caller; the caller sees only the exception.
                throw;
            }
            catch (Exception ex)
            {
                response.ResponseStatus = ResponseStatus.EXCEPTION;
                response.Result = false;
                response.Errors.Add(new ErrorModel { Message = ex.Message });
                Logger.LogError(ex, "Exception occured in Resubmit Sync");
                throw;
            }
            finally
            {
                Logger.LogDebug("Exiting");
            }
            // COMPLETED with a true result is reached only when no exception was thrown, including
            // when there was no DataFile entry to process.
            response.ResponseStatus = ResponseStatus.COMPLETED;
            response.Result = true;
            Logger.LogDebug("Exiting");
            return response;
        }
    }
}
