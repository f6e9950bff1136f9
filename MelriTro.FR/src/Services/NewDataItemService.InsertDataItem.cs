/*
 * Registers a newly submitted data file from a JSON payload, working only on the first entry of
 * its DataFile array. It checks the solution's review settings and looks for an active file with
 * the same title, then builds a file-info record that carries the file blob, optional fields,
 * promoted property values and supporting documents. Every check that throws runs before the
 * record is added to the repository. When triggerWF is set, a workflow message is built and passed
 * to TriggerWF together with the pending save task. After the save completes, any ROI logs are
 * stored through the ROI service.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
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
        /// <summary>
        /// SolutionId becomes the record's StoreId, and LibraryId is used both as the script store
        /// and as the key for the solution lookup. FileDictionary must be keyed by the FileId text
        /// exactly as it appears in the JSON.
        /// </summary>
        public async Task InsertDataItem(FinxContext finxContext, Guid SolutionId, JObject JsonObj, Guid LibraryId, Dictionary<string, string> FileDictionary, bool triggerWF = false)
        {
            Logger.LogDebug("Entering");
            // Only the first DataFile entry is read, and any further entries are ignored.
            JToken DataItem = JsonObj["DataFile"].FirstOrDefault();

            // create datafile in db with the json details
            Guid DataFileId = new Guid(((JValue)DataItem["FileId"]).Value.ToString());
            string Title = ((JValue)DataItem["Title"]).Value.ToString();

            Guid LibraryScriptId = LibraryId;
            string ScriptName = null;
            // ScriptName is optional, so the solution lookup below can receive null as the name.
            if (((JValue)DataItem["ScriptName"]) != null && ((JValue)DataItem["ScriptName"]).Value != null)
            {
                ScriptName = ((JValue)DataItem["ScriptName"]).Value.ToString();
            }
            var solutionDetail = await this.solutionService.GetSolutionByNameAsync(finxContext, LibraryScriptId, ScriptName);

            // A solution configured for Custom Workflow (compared case-insensitively) but with no
            // ComposerPkgID rejects the submission before anything is built.
            if (solutionDetail.Result.DataReviewProcess != null && solutionDetail.Result.DataReviewProcess.Equals("Custom Workflow", StringComparison.InvariantCultureIgnoreCase)
                && solutionDetail.Result.ComposerPkgID == null)
            {
                throw new FinxException("No_CustomWorkflow_Associated", "No custom workflow Associated with this solution");
            }

            // A clash is an active, latest, not-yet-completed file with the same title in the same
            // tenant, teamspace and store. FirstOrDefaultAsync on the projected Guid yields
            // Guid.Empty when no such file exists. The error message reports the incoming FileId,
            // not the existing one.
            var DataFileId1 = await this.fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId.Value && x.TeamspaceId == finxContext.TeamspaceId.Value && x.StoreId == SolutionId
                    && x.Title == Title && x.CompletedStoreId == null && x.IsLatest == true && x.State == (int)ReviewState.Active).Select(y => y.DataFileID).FirstOrDefaultAsync();
            if (DataFileId1 != Guid.Empty)
            {
                throw new FinxException("ID_Duplicate_File_Submission", string.Format("DataFileName already exists Title: {0} DataFileID: {1}", Title, DataFileId));
            }

            // The blob comes from FileDictionary under the FileId string, and the Dictionary
            // indexer throws KeyNotFoundException if no file was uploaded under that key.
            FR_FileBlob_DataFiles Blob = AddDataFileBlob(FileDictionary[((JValue)DataItem["FileId"]).Value.ToString()]);
            // A new submission always starts at version 1, marked latest, unlocked and in
            // SubmissionInProgress status.
            var fileInfoDataFile = new FR_FileInfo_DataFiles()
            {
                TenantId = finxContext.TenantId.Value,
                CreatedBy = finxContext.LoggedInUserId.Value,
                CreatedDate = DateTime.UtcNow,
                IsLatest = true,
                Locked = false,
                Version = 1,
                Title = Title,
                TeamspaceId = finxContext.TeamspaceId.Value,
                DataFileID = DataFileId,
                StoreId = SolutionId,
                ModifiedBy = finxContext.LoggedInUserId.Value,
                ModifiedDate = DateTime.UtcNow,
                FR_FileBlob_DataFiles = Blob,
                LockedBy = null,
                MovedToCompleted = false,
                Status = (byte)FileStatus.SubmissionInProgress,
                ScriptStoreId = LibraryScriptId
            };


            // Each optional field is copied only when its key is present with a non-null value, so
            // absent keys keep the entity's defaults.
            if (((JValue)DataItem["SAPClient"]) != null && ((JValue)DataItem["SAPClient"]).Value != null)
            {
                fileInfoDataFile.SapClient = ((JValue)DataItem["SAPClient"]).Value.ToString();
            }
            if (((JValue)DataItem["FileInfo"]) != null && ((JValue)DataItem["FileInfo"]).Value != null)
            {
                fileInfoDataFile.FileInfo = ((JValue)DataItem["FileInfo"]).Value.ToString();
            }
            if (((JValue)DataItem["Description"]) != null && ((JValue)DataItem["Description"]).Value != null)
            {
                fileInfoDataFile.Description = ((JValue)DataItem["Description"]).Value.ToString();
            }
            if (((JValue)DataItem["SAPSystemId"]) != null && ((JValue)DataItem["SAPSystemId"]).Value != null)
            {
                fileInfoDataFile.SapSystemId = ((JValue)DataItem["SAPSystemId"]).Value.ToString();
            }
            if (((JValue)DataItem["SAPConnectionName"]) != null && ((JValue)DataItem["SAPConnectionName"]).Value != null)
            {
                fileInfoDataFile.SapConnectionName = ((JValue)DataItem["SAPConnectionName"]).Value.ToString();
            }
            if (((JValue)DataItem["SystemPost"]) != null && ((JValue)DataItem["SystemPost"]).Value != null)
            {
                // SystemPost is converted from the raw value, which accepts a JSON boolean. The
                // next two flags are converted from their text, so "true" and "false" strings
                // work, and any other text throws FormatException.
                fileInfoDataFile.SystemPost = Convert.ToBoolean(((JValue)DataItem["SystemPost"]).Value);
            }
            if (((JValue)DataItem["Autorun"]) != null && ((JValue)DataItem["Autorun"]).Value != null)
            {
                fileInfoDataFile.Autorun = Convert.ToBoolean((((JValue)DataItem["Autorun"]).Value.ToString()));
            }
            if (((JValue)DataItem["AutoRunAfterReview"]) != null && ((JValue)DataItem["AutoRunAfterReview"]).Value != null)
            {
                fileInfoDataFile.AutoRunAfterReview = Convert.ToBoolean((((JValue)DataItem["AutoRunAfterReview"]).Value.ToString()));
            }
            // Blank or whitespace-only AutoRunTime text is skipped. RoundtripKind keeps the kind
            // stated in the text, so a value ending in Z is parsed as UTC.
            if (((JValue)DataItem["AutoRunTime"]) != null && ((JValue)DataItem["AutoRunTime"]).Value != null && ((JValue)DataItem["AutoRunTime"]).Value.ToString().Trim() != string.Empty)
            {
                string autorunTime = (((JValue)DataItem["AutoRunTime"]).Value.ToString());
                fileInfoDataFile.AutoRunTime = DateTime.Parse(autorunTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
            }

            // An AutoRunTime that was never set is stored as the fixed 1900-01-01 value instead of
            // DateTime.MinValue.
            if (fileInfoDataFile.AutoRunTime == DateTime.MinValue)
            {
                fileInfoDataFile.AutoRunTime = Convert.ToDateTime("1900-01-01");
            }

            if (((JValue)DataItem["ScriptName"]) != null && ((JValue)DataItem["ScriptName"]).Value != null)
            {
                fileInfoDataFile.ScriptName = ScriptName;
            }

            if (((JValue)DataItem["ScriptVersion"]) != null && ((JValue)DataItem["ScriptVersion"]).Value != null)
            {
                // Convert.ToInt16 throws OverflowException above 32767, and the row counts below
                // throw beyond the int range.
                short ScriptVersion = Convert.ToInt16((((JValue)DataItem["ScriptVersion"]).Value.ToString()));
                fileInfoDataFile.ScriptVersion = ScriptVersion;
            }
            if (((JValue)DataItem["TotalRows"]) != null && ((JValue)DataItem["TotalRows"]).Value != null)
            {
                int TotalRows = Convert.ToInt32((((JValue)DataItem["TotalRows"]).Value.ToString()));
                fileInfoDataFile.TotalRows = TotalRows;
            }
            if (((JValue)DataItem["ErrorRows"]) != null && ((JValue)DataItem["ErrorRows"]).Value != null)
            {
                int ErrorRows = Convert.ToInt32((((JValue)DataItem["ErrorRows"]).Value.ToString()));
                fileInfoDataFile.ErrorRows = ErrorRows;
            }
            if (((JValue)DataItem["AutoRunStatus"]) != null && ((JValue)DataItem["AutoRunStatus"]).Value != null)
            {
                Constant.AutoRunStatus autoRunStatus = Constant.AutoRunStatus.None;
                // If parsing fails, TryParse sets the out value to the enum's zero value, so the
                // None initialiser does not survive an unknown name. A numeric string such as "2"
                // parses even when no member has that value.
                Enum.TryParse<Constant.AutoRunStatus>((((JValue)DataItem["AutoRunStatus"]).Value.ToString()), out autoRunStatus);
                fileInfoDataFile.AutoRunStatus = (byte)autoRunStatus;
            }
            if (((JValue)DataItem["AutoRunMessage"]) != null && ((JValue)DataItem["AutoRunMessage"]).Value != null)
            {
                fileInfoDataFile.AutoRunMessage = ((JValue)DataItem["AutoRunMessage"]).Value.ToString();
            }

            // This lookup selects the solution's active script record, whose promotion metadata
            // defines which property keys the file will carry.
            var scriptfileInfo = await this.fileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.ScriptId == SolutionId && x.State == (int)ReviewState.Active).FirstOrDefaultAsync();
            Dictionary<string, object> extendedProperties = new Dictionary<string, object>();
            Dictionary<string, object> KVPairs = new Dictionary<string, object>();
            string runtimeId = string.Empty;
            object value = null;
            // Compact JSON text of the submitted ExtendedProperties is deserialized into a
            // name-to-value dictionary that the loop below reads.
            if (DataItem["ExtendedProperties"] != null && !string.IsNullOrEmpty(DataItem["ExtendedProperties"].ToString()))
            {
                var JExtendedProperties = DataItem["ExtendedProperties"].ToString(Newtonsoft.Json.Formatting.None);
                extendedProperties = JsonConvert.DeserializeObject<Dictionary<string, object>>(JExtendedProperties);
            }
            if (scriptfileInfo.PropertyPromotionMetadata != null)
            {
                var ppf = JsonConvert.DeserializeObject<List<PropertyPromotionFields>>(scriptfileInfo.PropertyPromotionMetadata);
                // Each promotion field contributes one key, its RuntimeId. The metadata value is
                // used unless the field is marked sync and the submission supplies that key. For
                // example, metadata {RuntimeId "A", value 5, sync true} with extended properties
                // {"A": 7} stores "A": 7, while sync false stores "A": 5.
                foreach (PropertyPromotionFields data_PPF in ppf)
                {
                    runtimeId = data_PPF.RuntimeId;
                    value = data_PPF.value;
                    if (data_PPF.sync)
                    {
                        if (extendedProperties.Count() > 0)
                        {
                            if (extendedProperties.ContainsKey(data_PPF.RuntimeId))
                            {
                                object tempvalue = data_PPF.value;
                                if (extendedProperties.TryGetValue(data_PPF.RuntimeId, out tempvalue))
                                    value = tempvalue;

                            }
                        }
                    }
                    // Dictionary.Add throws ArgumentException if the metadata repeats a RuntimeId.
                    KVPairs.Add(runtimeId, value);
                }
            }
            // With no promotion metadata, the stored value is the empty object "{}".
            string propPromotionValues = JsonConvert.SerializeObject(KVPairs);
            fileInfoDataFile.PropPromotionValues = propPromotionValues;
            // DataReviewProcess is mandatory, and it drives the reviewer check, the posted status
            // and the workflow type.
            if (((JValue)DataItem["DataReviewProcess"]) != null && ((JValue)DataItem["DataReviewProcess"]).Value != null)
            {
                string DataReviewProcess = ((JValue)DataItem["DataReviewProcess"]).Value.ToString();
                fileInfoDataFile.DataReviewProcess = DataReviewProcess;
            }
            else
            {
                throw new FinxException("DataReviewProcess_NotFound", "DataReviewProcess not found");
            }

            // A ReviewerId, when present, must be GUID text. One is required for both
            // review-and-post processes. The Separately name contains an en dash while One Step
            // uses a hyphen, and the comparisons match those characters exactly, ignoring only
            // case.
            if (((JValue)DataItem["ReviewerId"]) != null && !string.IsNullOrEmpty(Convert.ToString(((JValue)DataItem["ReviewerId"]).Value)))
                fileInfoDataFile.ReviewerId = new Guid(((JValue)DataItem["ReviewerId"]).Value.ToString());
            else if (fileInfoDataFile.DataReviewProcess != null && (fileInfoDataFile.DataReviewProcess.Equals("Review And Post – Separately", StringComparison.InvariantCultureIgnoreCase) || fileInfoDataFile.DataReviewProcess.Equals("Review And Post - One Step", StringComparison.InvariantCultureIgnoreCase)))
                throw new FinxException("Reviewer_NotFound", "Reviewer NotFound");

            // Without a review process the file is recorded as Posted straight away, not as in
            // progress.
            if (fileInfoDataFile.DataReviewProcess.Equals("No Data Review Process", StringComparison.InvariantCultureIgnoreCase))
                fileInfoDataFile.Status = (byte)FileStatus.Posted;
            if (JsonObj.ContainsKey("SupportingFiles"))
            {
                // Supporting document names are joined with commas in processing order, so "a.pdf"
                // then "b.xlsx" gives "a.pdf,b.xlsx".
                IEnumerable<FR_FileInfo_SupportingDocuments> supporting = SupportingFilesProcessor(finxContext, FileDictionary, JsonObj, LibraryId, SolutionId);
                fileInfoDataFile.FR_FileInfo_SupportingDocuments = (ICollection<FR_FileInfo_SupportingDocuments>)supporting;
                foreach (string filename in supporting.Select(x => x.FileName))
                {
                    fileInfoDataFile.SupportingDocs = fileInfoDataFile.SupportingDocs == null ? filename : fileInfoDataFile.SupportingDocs + "," + filename;
                }
            }
            // Nothing is added to the repository until every validation above has passed.
            this.fileInfoDataFileRepository.Add(fileInfoDataFile);

            // The save is started but not awaited here; the pending task is handed to TriggerWF,
            // so the workflow call receives it rather than this method waiting before the workflow
            // message is built. This method then awaits the save itself, with or without a workflow.
            Task t = this.fileInfoDataFileRepository.SaveChangesAsync();

            if (triggerWF)
            {
                // Start Workflow
                DataFileMessageModel DFRMsgMsg = new DataFileMessageModel()
                {
                    StoreId = fileInfoDataFile.StoreId,
                };
                // Custom Workflow sends a submit workflow named from the solution, and both
                // review-and-post processes and the no-review process send a post workflow. Any
                // other process name leaves StoreWorkFlowType at its default.
                if (fileInfoDataFile.DataReviewProcess.Equals("Custom Workflow", StringComparison.InvariantCultureIgnoreCase))
                {
                    DFRMsgMsg.StoreWorkFlowType = WorkFlowType.SubmitWorkFlow;
                    DFRMsgMsg.WFName = solutionDetail.Result.DataReviewProcessName;
                }
                else if (fileInfoDataFile.DataReviewProcess.Equals("No Data Review Process", StringComparison.InvariantCultureIgnoreCase))
                {
                    DFRMsgMsg.StoreWorkFlowType = WorkFlowType.PostWorkFlow;
                }
                else if (fileInfoDataFile.DataReviewProcess.Equals("Review And Post – Separately", StringComparison.InvariantCultureIgnoreCase)
                    || fileInfoDataFile.DataReviewProcess.Equals("Review And Post - One Step", StringComparison.InvariantCultureIgnoreCase))
                {
                    DFRMsgMsg.StoreWorkFlowType = WorkFlowType.PostWorkFlow;
                }

                DFRMsgMsg.CreatedBy = finxContext.LoggedInUserId.Value;
                DFRMsgMsg.RefId2 = finxContext.TeamspaceId.Value;//Refid2 will be teamspaceid
                DFRMsgMsg.TenantId = finxContext.TenantId.Value;
                DFRMsgMsg.IsEdited = false;
                DFRMsgMsg.StoreName = null;
                // The message carries the FileId taken from the JSON, which is the same id stored
                // on the record.
                DFRMsgMsg.DataFileID = DataFileId;
                DFRMsgMsg.ReviewerId = fileInfoDataFile.ReviewerId;
                DFRMsgMsg.FileName = fileInfoDataFile.Title;
                DFRMsgMsg.LibraryType = LibraryType.DataFile;

                await TriggerWF(JsonObj, DFRMsgMsg, fileInfoDataFile, t);
            }
            // Awaiting here means any save failure surfaces from this method whether or not a
            // workflow was triggered, and it also happens before any ROI logs are written.
            await t;

            // ROI must be a JSON string value holding serialized log JSON, since the JValue cast
            // rejects an array or object token. ToString on a string token returns its raw text
            // for deserializing.
            if (((JValue)DataItem["ROI"]) != null && ((JValue)DataItem["ROI"]).Value != null)
            {
                string ROI = DataItem["ROI"].ToString();
                // UG solutions store query ROI logs, and every other script type stores
                // transaction ROI logs.
                if (solutionDetail.Result.ScriptType == (int)StoreScriptType.UG)
                {
                    var ugLogList = JsonConvert.DeserializeObject<List<SharedInfra.Models.UG.QueryROILogs>>(ROI);
                    await roiService.AddQueryRoi(ugLogList);
                }
                else
                {
                    var tranLogList = JsonConvert.DeserializeObject<List<SharedInfra.Models.UG.TransactionROILogs>>(ROI);
                    await roiService.AddTransactionRoi(tranLogList);
                }
            }
            Logger.LogDebug("Exiting");
        }
    }
}
