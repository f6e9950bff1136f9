/*
 * Stores a new version of an existing data file from a JSON payload and a dictionary of uploaded
 * file bytes, and can start its review workflow. ProcessDataFile finds the current latest active
 * row for the tenant, teamspace, library, solution and item, and requires the payload version to
 * be exactly one higher. It builds a new row that keeps the old title, fills optional fields from
 * the payload and attaches the uploaded blob. It then marks the old row as not latest and starts
 * the save. When triggerWF is set, the save task goes to TriggerWF before it is awaited.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.FR.Services
{
    public partial class NewDataItemService : INewDataItemService
    {
        #region private methods

        /// <summary>
        /// JsonObj must hold a "DataFile" array whose first element carries at least Version,
        /// FileId and DataReviewProcess. FileDictionary maps each FileId to its bytes. LibraryId is
        /// also used as the script store id, and ItemId as the data file id shared by all versions.
        /// </summary>
        private async Task ProcessDataFile(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid ItemId, Newtonsoft.Json.Linq.JObject JsonObj, Dictionary<string, byte[]> FileDictionary, bool triggerWF)
        {

            Logger.LogDebug("Entering");

            // Only the first element of the DataFile array is read; any further elements are
            // ignored.
            var DataFile = JsonObj["DataFile"].FirstOrDefault();
            Guid DataFileId = ItemId;
            short version = Convert.ToInt16(((Newtonsoft.Json.Linq.JValue)DataFile["Version"]).ToString());
            Guid ScriptStoreId = LibraryId;
            string ScriptName = null;

            // Only the latest active row is matched; SingleOrDefaultAsync returns null when none
            // matches and throws when more than one does.
            FR_FileInfo_DataFiles objDataFile = await fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId
                              && x.TeamspaceId == finxContext.TeamspaceId && x.ScriptStoreId == LibraryId
                              && x.StoreId == SolutionId
                              && x.DataFileID == ItemId
                              && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active).SingleOrDefaultAsync();

            if (objDataFile == null)
            {
                throw new FinxException("DataFile_NOT_FOUND", "Data File not Found");
            }

            // The payload must announce the next version: if the stored Version is 3, the payload
            // Version must be 4, otherwise Version_Mismatch is thrown and nothing is written.
            if (Convert.ToInt16(objDataFile.Version + 1) != version)
            {
                throw new FinxException("Version_Mismatch", "Version_Mismatch");
            }
            else
            {
                // The title is carried over from the previous version, not taken from the payload.
                var title = objDataFile.Title;

                // ScriptName stays null when the key is missing or holds a JSON null.
                if ((Newtonsoft.Json.Linq.JValue)DataFile["ScriptName"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["ScriptName"]).Value != null)
                {
                    ScriptName = ((Newtonsoft.Json.Linq.JValue)DataFile["ScriptName"]).Value.ToString();
                }
                // The script's settings decide whether a custom workflow name is required, and
                // later supply WFName for the workflow message.
                var scriptFile = (await solutionService.GetSolutionByNameAsync(finxContext, ScriptStoreId, ScriptName)).Result as ScriptFileInfo;

                // A script set to "Custom Workflow" must name its workflow, or the upload is
                // rejected before anything is written.
                if (scriptFile.DataReviewProcess != null && scriptFile.DataReviewProcess.Equals("Custom Workflow", StringComparison.InvariantCultureIgnoreCase))
                    if (string.IsNullOrEmpty(scriptFile.DataReviewProcessName))
                    {
                        throw new FinxException("No_CustomWorkflow_Associated", "No custom workflow associated with this solution");
                    }


                // The blob comes from the bytes stored under the payload's FileId; a FileId
                // missing from the dictionary makes the indexer throw KeyNotFoundException.
                FR_FileBlob_DataFiles fileBlobDataFiles = AddDataFileBlob(FileDictionary[((Newtonsoft.Json.Linq.JValue)DataFile["FileId"]).Value.ToString()]);
                // The new row keeps the same DataFileID as the old one, so all versions of a file
                // share one id and differ by Version and IsLatest.
                FR_FileInfo_DataFiles dataFile = new FR_FileInfo_DataFiles();
                dataFile.TenantId = finxContext.TenantId.Value;
                dataFile.CreatedBy = finxContext.LoggedInUserId.Value;
                dataFile.CreatedDate = DateTime.UtcNow;
                dataFile.IsLatest = true;
                dataFile.Locked = false;
                dataFile.Version = version;
                dataFile.Title = title;
                dataFile.TeamspaceId = finxContext.TeamspaceId.Value;
                dataFile.DataFileID = DataFileId;
                dataFile.StoreId = SolutionId;
                dataFile.ModifiedBy = finxContext.LoggedInUserId.Value;
                dataFile.ModifiedDate = DateTime.UtcNow;
                dataFile.FR_FileBlob_DataFiles = fileBlobDataFiles;
                dataFile.LockedBy = null;
                dataFile.MovedToCompleted = false;
                // Status starts at 0 and changes only for the no-review process further down.
                dataFile.Status = 0;
                dataFile.ScriptStoreId = ScriptStoreId;

                // Each optional field below is copied only when its key exists and its value is
                // not JSON null; otherwise the new entity keeps its default.
                if ((Newtonsoft.Json.Linq.JValue)DataFile["SAPClient"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["SAPClient"]).Value != null)
                {
                    dataFile.SapClient = ((Newtonsoft.Json.Linq.JValue)DataFile["SAPClient"]).Value.ToString();
                }
                if ((Newtonsoft.Json.Linq.JValue)DataFile["FileInfo"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["FileInfo"]).Value != null)
                {
                    dataFile.FileInfo = ((Newtonsoft.Json.Linq.JValue)DataFile["FileInfo"]).Value.ToString();
                }
                if ((Newtonsoft.Json.Linq.JValue)DataFile["Description"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["Description"]).Value != null)
                {
                    dataFile.Description = ((Newtonsoft.Json.Linq.JValue)DataFile["Description"]).Value.ToString();
                }
                if ((Newtonsoft.Json.Linq.JValue)DataFile["SAPSystemId"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["SAPSystemId"]).Value != null)
                {
                    dataFile.SapSystemId = ((Newtonsoft.Json.Linq.JValue)DataFile["SAPSystemId"]).Value.ToString();
                }
                if ((Newtonsoft.Json.Linq.JValue)DataFile["SAPConnectionName"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["SAPConnectionName"]).Value != null)
                {
                    dataFile.SapConnectionName = ((Newtonsoft.Json.Linq.JValue)DataFile["SAPConnectionName"]).Value.ToString();
                }
                if ((Newtonsoft.Json.Linq.JValue)DataFile["SystemPost"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["SystemPost"]).Value != null)
                {
                    // Convert.ToBoolean accepts a JSON boolean or the strings "true" and "false"
                    // in any case; other text throws FormatException.
                    dataFile.SystemPost = Convert.ToBoolean(((Newtonsoft.Json.Linq.JValue)DataFile["SystemPost"]).Value);
                }
                if ((Newtonsoft.Json.Linq.JValue)DataFile["Autorun"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["Autorun"]).Value != null)
                {
                    dataFile.Autorun = Convert.ToBoolean(((Newtonsoft.Json.Linq.JValue)DataFile["Autorun"]).Value.ToString());
                }
                if ((Newtonsoft.Json.Linq.JValue)DataFile["AutoRunAfterReview"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["AutoRunAfterReview"]).Value != null)
                {
                    dataFile.AutoRunAfterReview = Convert.ToBoolean(((Newtonsoft.Json.Linq.JValue)DataFile["AutoRunAfterReview"]).Value.ToString());
                }
                // Blank or whitespace-only AutoRunTime values are skipped. RoundtripKind keeps the
                // kind the string states, so a trailing Z gives a UTC value.
                if ((Newtonsoft.Json.Linq.JValue)DataFile["AutoRunTime"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["AutoRunTime"]).Value != null && ((Newtonsoft.Json.Linq.JValue)DataFile["AutoRunTime"]).Value.ToString().Trim() != string.Empty)
                {
                    string runDate = ((Newtonsoft.Json.Linq.JValue)DataFile["AutoRunTime"]).Value.ToString();
                    dataFile.AutoRunTime = DateTime.Parse(runDate, null, System.Globalization.DateTimeStyles.RoundtripKind);
                }

                // When no run time was given, the minimum DateTime is replaced by a fixed early
                // date parsed from a string.
                if (dataFile.AutoRunTime == DateTime.MinValue)
                {
                    dataFile.AutoRunTime = Convert.ToDateTime("1900-01-01");
                }
                if ((Newtonsoft.Json.Linq.JValue)DataFile["ScriptName"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["ScriptName"]).Value != null)
                {
                    dataFile.ScriptName = ScriptName;
                }
                if ((Newtonsoft.Json.Linq.JValue)DataFile["ScriptVersion"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["ScriptVersion"]).Value != null)
                {
                    // ScriptVersion is converted to short and the row counts to int; non-numeric
                    // text throws FormatException and out-of-range numbers throw
                    // OverflowException.
                    var sv = Convert.ToInt16(((Newtonsoft.Json.Linq.JValue)DataFile["ScriptVersion"]).Value.ToString());
                    dataFile.ScriptVersion = sv;
                }
                if ((Newtonsoft.Json.Linq.JValue)DataFile["TotalRows"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["TotalRows"]).Value != null)
                {
                    var TotalRows = Convert.ToInt32(((Newtonsoft.Json.Linq.JValue)DataFile["TotalRows"]).Value.ToString());
                    dataFile.TotalRows = TotalRows;
                }
                if ((Newtonsoft.Json.Linq.JValue)DataFile["ErrorRows"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["ErrorRows"]).Value != null)
                {
                    var ErrorRows = Convert.ToInt32(((Newtonsoft.Json.Linq.JValue)DataFile["ErrorRows"]).Value.ToString());
                    dataFile.ErrorRows = ErrorRows;
                }
                if ((Newtonsoft.Json.Linq.JValue)DataFile["AutoRunStatus"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["AutoRunStatus"]).Value != null)
                {
                    // The result of Enum.TryParse is ignored: unknown text leaves the value 0, and
                    // numeric strings are also accepted, then stored as a byte.
                    AutoRunStatus intRunStatus = 0;
                    Enum.TryParse(((Newtonsoft.Json.Linq.JValue)DataFile["AutoRunStatus"]).Value.ToString(), out intRunStatus);
                    dataFile.AutoRunStatus = (byte)intRunStatus;
                }
                if ((Newtonsoft.Json.Linq.JValue)DataFile["AutoRunMessage"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["AutoRunMessage"]).Value != null)
                {
                    dataFile.AutoRunMessage = ((Newtonsoft.Json.Linq.JValue)DataFile["AutoRunMessage"]).Value.ToString();
                }
                // ExtendedProperties may be any JSON token; it is stored as compact JSON text
                // because Formatting.None removes indentation.
                if (DataFile["ExtendedProperties"] != null && !string.IsNullOrEmpty(DataFile["ExtendedProperties"].ToString()))
                {
                    string PropPromotionValues = DataFile["ExtendedProperties"].ToString(Newtonsoft.Json.Formatting.None);
                    dataFile.PropPromotionValues = PropPromotionValues;
                }

                //added for WF functionality
                if ((Newtonsoft.Json.Linq.JValue)DataFile["DataReviewProcess"] != null && ((Newtonsoft.Json.Linq.JValue)DataFile["DataReviewProcess"]).Value != null)
                {
                    // DataReviewProcess is required; when it is missing or null, the upload fails
                    // here before anything is saved.
                    string DataReviewProcess = ((Newtonsoft.Json.Linq.JValue)DataFile["DataReviewProcess"]).Value.ToString();
                    dataFile.DataReviewProcess = DataReviewProcess;
                }
                else
                {
                    throw new FinxException("DataReviewProcess_NotFound", "DataReviewProcess not found");
                }

                // ReviewerId is parsed as a Guid when present. It is required only for the two
                // Review And Post processes, whose names are matched exactly apart from case,
                // including the different dash characters in each name.
                if ((Newtonsoft.Json.Linq.JValue)DataFile["ReviewerId"] != null && !string.IsNullOrEmpty(Convert.ToString(((Newtonsoft.Json.Linq.JValue)DataFile["ReviewerId"]).Value)))
                    dataFile.ReviewerId = new Guid(((Newtonsoft.Json.Linq.JValue)DataFile["ReviewerId"]).Value.ToString());
                else if (dataFile.DataReviewProcess != null && (dataFile.DataReviewProcess.Equals("Review And Post – Separately", StringComparison.InvariantCultureIgnoreCase) || dataFile.DataReviewProcess.Equals("Review And Post - One Step", StringComparison.InvariantCultureIgnoreCase)))
                    throw new FinxException("Reviewer_NotFound", "Reviewer NotFound");

                // With no review process, the new row is marked NotSubmitted instead of keeping
                // status 0.
                if (dataFile.DataReviewProcess.Equals("No Data Review Process", StringComparison.InvariantCultureIgnoreCase))
                    dataFile.Status = (int)DataFileStatus.NotSubmitted;

                if (JsonObj.ContainsKey("SupportingFiles"))
                {
                    // Supporting files are attached only when the top-level JSON has a
                    // SupportingFiles key.
                    dataFile.FR_FileInfo_SupportingDocuments = SupportingFilesProcessor(finxContext, FileDictionary, JsonObj, LibraryId, SolutionId);
                }
                // The old row loses its latest flag in the same save that adds the new row, so
                // afterwards only the new version is latest.
                objDataFile.IsLatest = false;

                fileInfoDataFileRepository.Update(objDataFile);
                fileInfoDataFileRepository.Add(dataFile);
                // The save is started but not awaited here; the task goes to TriggerWF and is
                // awaited afterwards, so a save error surfaces there or inside TriggerWF.
                var updatedDataFileCount = fileInfoDataFileRepository.SaveChangesAsync();

                if (triggerWF)
                {
                    var obj = new DataFileMessageModel
                    {
                        StoreId = dataFile.StoreId
                    };
                    // The review process chooses the workflow type; a process matching none of the
                    // branches leaves StoreWorkFlowType at its default.
                    if (dataFile.DataReviewProcess.Equals("Custom Workflow", StringComparison.InvariantCultureIgnoreCase))
                    {
                        obj.StoreWorkFlowType = WorkFlowType.UserDefined;
                        obj.WFName = scriptFile.DataReviewProcessName;
                    }
                    else if (dataFile.DataReviewProcess.Equals("No Data Review Process", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Files with no review process still use the ReviewAndPost workflow type,
                        // the same as the two Review And Post processes.
                        obj.StoreWorkFlowType = WorkFlowType.ReviewAndPost;
                    }
                    else if (dataFile.DataReviewProcess.Equals("Review And Post – Separately", StringComparison.InvariantCultureIgnoreCase) || dataFile.DataReviewProcess.Equals("Review And Post - One Step", StringComparison.InvariantCultureIgnoreCase))
                    {
                        obj.StoreWorkFlowType = WorkFlowType.ReviewAndPost;
                    }
                    obj.CreatedBy = finxContext.LoggedInUserId.Value;
                    // Casting a nullable Guid throws InvalidOperationException when the context
                    // has no teamspace or tenant.
                    obj.RefId2 = (Guid)finxContext.TeamspaceId;
                    obj.TenantId = (Guid)finxContext.TenantId;
                    obj.IsEdited = false;

                    obj.StoreName = null;
                    // The message carries the shared data file id, not an id for this version.
                    obj.DataFileID = DataFileId;
                    obj.ReviewerId = dataFile.ReviewerId;
                    obj.FileName = dataFile.Title;
                    obj.LibraryType = LibraryType.DataFile;
                    await TriggerWF(JsonObj, obj, dataFile, updatedDataFileCount);
                }
                // Waiting for the save here ensures that its errors reach the caller even when no
                // workflow was triggered.
                await updatedDataFileCount;

            }

            Logger.LogDebug("Exiting");

        }
        #endregion
    }
}
