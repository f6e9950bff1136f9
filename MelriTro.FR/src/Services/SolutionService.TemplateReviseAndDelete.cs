/*
 * Revises a library solution's script record into a new version with an attached data template,
 * and marks solutions for deletion. TemplateReviseSubmitSync decodes the uploaded files, checks
 * the teamspace preferences and the requested version, then clones the latest script row into a
 * new latest row and retires the old one. DataTemplateReviseProcessor builds the template row from
 * the same JSON and the decoded files. The delete path logs each latest script row before asking
 * the repository to mark the IDs, and ValidateDeleteItemAsync reports whether any of the IDs still
 * have script rows in the current teamspace.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.IServices.UG;
using MelriTro.SharedInfra.Models;

namespace MelriTro.FR.Services
{
    /// <summary>
    /// Contains methods for performing CRUD operations on Solution Objects.
    /// </summary>
    public partial class SolutionService : ISolutionService
    {
        /// <summary>
        /// Everything is staged in the script repository and written by one SaveChangesAsync at the
        /// end, so a failure at any earlier check leaves nothing saved. Failures are logged and
        /// rethrown, so callers get the exception instead of a failure response.
        /// </summary>
        public async Task<ServiceResponse<bool>> TemplateReviseSubmitSync(FinxContext finxContext, bool triggerWF, JObject JsonObj, Guid LibraryId, Guid solutionid)
        {
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<bool>();
            try
            {
                // Keys are compared case-insensitively, so a later lookup by FileId text matches
                // whatever casing the JSON uses. A repeated FileId makes Add throw, and invalid
                // base64 makes FromBase64String throw; both end in the general catch.
                Dictionary<string, byte[]> FileDictionary = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
                if (JsonObj.ContainsKey("FileContents"))
                {
                    JToken FileContents = JsonObj["FileContents"];
                    foreach (var item in FileContents)
                    {
                        // File entries that lack either FileId or FileBlob are skipped without
                        // error.
                        if (item["FileId"] != null && item["FileBlob"] != null)
                            FileDictionary.Add(item["FileId"].ToString(), Convert.FromBase64String(item["FileBlob"].ToString()));
                    }
                }
                // TeamspaceId.Value throws if the context has no teamspace.
                var preference = await ApplicationDefaultsService.GetPreferences(finxContext.TeamspaceId.Value, (byte)EnumResource.App, (byte)EnumKeyCategory.Preferences);

                if (preference.ResponseStatus != ResponseStatus.Success)
                {
                    Logger.LogError("Preferences are not avaiable");
                    throw new FinxException("Preferences_NOT_FOUND", "Preferences are not avaiable");
                }
                var AllowRevisionofDataTemplates = preference.Result.GenAllowRevisionofDataTemplates;
                if (AllowRevisionofDataTemplates == false)
                {
                    Logger.LogError("Revision of data template not allowed");
                    throw new FinxException("Data_Tempalte_Revision_not_Allowed", "Revision of data template not allowed");
                }

                // Only the first element of Data_Templates is read; if the array is empty,
                // DataTemplate is null and reading Version throws.
                JToken DataTemplate = (JsonObj["Data_Templates"]).FirstOrDefault();
                short version = Convert.ToInt16((((JValue)DataTemplate["Version"]).Value).ToString());
                // Finds the current version of the solution: the latest active library script for
                // this ID within the caller's tenant and teamspace.
                FR_FileInfo_ScriptFiles script = iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.ScriptId == solutionid && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active && x.ScriptType == (int)FR.Constant.ScriptType.Library).FirstOrDefault();
                if (script == null)
                {
                    Logger.LogError("Script File does not exists");
                    throw new FinxException("ScriptFile_NOT_FOUND", "Script File does not exists");
                }
                // The submitted version must be exactly one above the stored one: stored 3 with
                // submitted 4 passes, while submitted 3 or 5 throws Version_Mismatch.
                if (version != Convert.ToInt16(script.Version + 1))
                {
                    Logger.LogError("Script File Version mismatch");
                    throw new FinxException("Version_Mismatch", "Script File Version mismatch");
                }
                // The new row copies the old row's fields, but its version, modifier and modified
                // date come from this request.
                var newscript = new FR_FileInfo_ScriptFiles();
                newscript.Autorun = script.Autorun;
                newscript.Category = script.Category;
                newscript.Comments = script.Comments;
                newscript.ComposerPkgID = script.ComposerPkgID;
                newscript.CreatedBy = script.CreatedBy;
                newscript.CreatedDate = script.CreatedDate;
                newscript.DataReviewProcess = script.DataReviewProcess;
                newscript.DataReviewProcessName = script.DataReviewProcessName;
                newscript.DefaultPermssion = script.DefaultPermssion;
                newscript.Description = script.Description;
                newscript.FileAsAttachment = script.FileAsAttachment;
                newscript.FileName = script.FileName;

                // The same child entity instances are added to the new row's collections, not
                // copies of them.
                newscript.FR_FileInfo_SupportingDocuments = new List<FR_FileInfo_SupportingDocuments>();
                foreach (var item in script.FR_FileInfo_SupportingDocuments)
                {
                    newscript.FR_FileInfo_SupportingDocuments.Add(item);
                }
                newscript.ScriptFiles = new List<FR_MetaInfo_ScriptFiles>();
                foreach (var item in script.ScriptFiles)
                {
                    newscript.ScriptFiles.Add(item);
                }
                newscript.IsLatest = true;
                newscript.LinkedScriptFiles = script.LinkedScriptFiles;
                newscript.Locked = script.Locked;
                newscript.ModifiedBy = finxContext.LoggedInUserId;
                newscript.ModifiedDate = DateTime.UtcNow;
                newscript.MultipleScriptType = script.MultipleScriptType;
                newscript.NotificationList = script.NotificationList;
                newscript.PPFDefaultValue = script.PPFDefaultValue;
                newscript.PropertyPromotionMetadata = script.PropertyPromotionMetadata;
                newscript.PublishAsWebService = script.PublishAsWebService;
                newscript.ReferenceSchemaType = script.ReferenceSchemaType;
                newscript.ReviewerId = script.ReviewerId;
                newscript.Runnable = script.Runnable;
                newscript.RunnerRequired = script.RunnerRequired;
                newscript.SapClient = script.SapClient;
                newscript.SapConnectionName = script.SapConnectionName;
                newscript.SAPObjects = script.SAPObjects;
                newscript.SapSystemId = script.SapSystemId;
                newscript.Scope = script.Scope;
                newscript.ScriptId = script.ScriptId;
                newscript.ScriptType = script.ScriptType;
                newscript.SSID = script.SSID;
                newscript.State = script.State;
                newscript.Status = script.Status;
                newscript.StoreId = script.StoreId;
                newscript.SupportingDocs = script.SupportingDocs;
                newscript.SystemPost = script.SystemPost;
                newscript.SystemUsageLevel = script.SystemUsageLevel;
                newscript.TeamspaceId = script.TeamspaceId;
                newscript.TenantId = script.TenantId;
                newscript.Version = version;
                // Clearing the flag on the old row, together with adding the new row as latest,
                // keeps a single latest row per ScriptId once both are saved.
                script.IsLatest = false;

                // The template row is built and linked only when Data_Templates has values; its
                // file name and store ID are also copied onto the script row.
                if (JsonObj.ContainsKey("Data_Templates") && JsonObj["Data_Templates"].HasValues)
                {
                    var dataTemplate = DataTemplateReviseProcessor(finxContext, JsonObj, FileDictionary, solutionid, version);
                    newscript.DataTemplate = dataTemplate;
                    newscript.DataTemplateName = dataTemplate.FileName;
                    newscript.DataTemplateStoreId = dataTemplate.StoreId;
                }
                // Update must be staged along with Add so the retired old row and the new row are
                // saved together.
                iFileInfoScriptRepository.Update(script);
                iFileInfoScriptRepository.Add(newscript);
                await iFileInfoScriptRepository.SaveChangesAsync();
                
            }
            catch (FinxException ex)
            {
                response.ResponseStatus = ResponseStatus.Failure;
                response.Result = false;
                response.Errors = ex.Errors;
                foreach (var err in ex.Errors)
                {
                    // The same message is logged once for each error the exception carries.
                    Logger.LogError(ex, "Finx Exception occured in Submit Sync");
                }
                Logger.LogDebug("Exiting");
                throw;
            }
            catch (Exception ex)
            {
                response.ResponseStatus = ResponseStatus.Failure;
                response.Result = false;
                response.Errors.Add(new ErrorModel { Message = ex.Message });
                Logger.LogError(ex, "Exception occured in submission");
                Logger.LogDebug("Exiting");
                throw;
            }
            response.ResponseStatus = ResponseStatus.Created;
            response.Result = true;
            Logger.LogDebug("Solution submitted successfully.");
            Logger.LogDebug("Exiting");
            return response;
        }
        /// <summary>
        /// Builds a new latest, unlocked data template row from the first Data_Templates entry. Its
        /// Version comes from the JSON, and its ScriptVersion ties it to the revised script
        /// version. StoreId and ScriptId are both set to the solution ID.
        /// </summary>
        private FR_FileInfo_DataTemplates DataTemplateReviseProcessor(FinxContext finxContext, JObject JsonObj, Dictionary<string, byte[]> FileDictionary, Guid ScriptId, short Scriptversion)
        {
            Logger.LogDebug("Entering");
            JToken dataTemplate = (JsonObj["Data_Templates"]).FirstOrDefault();
            var fileName = (((JValue)dataTemplate["Title"]).Value).ToString();
            var version = Convert.ToInt16((((JValue)dataTemplate["Version"]).Value).ToString());
            Guid fileId = new Guid((((JValue)dataTemplate["FileId"]).Value).ToString());
            // The blob is looked up by the entry's FileId text, so the matching FileContents entry
            // must have been supplied; otherwise the dictionary indexer throws
            // KeyNotFoundException.
            var DataTemplateBlob = AddDataTemplateBlob(FileDictionary[(((JValue)dataTemplate["FileId"]).Value).ToString()]);

            var dataTempalte = new FR_FileInfo_DataTemplates();
            // Each Value call on the context's nullable IDs throws InvalidOperationException if
            // that ID is missing.
            dataTempalte.TenantId = finxContext.TenantId.Value;
            dataTempalte.CreatedBy = finxContext.LoggedInUserId.Value;
            dataTempalte.CreatedDate = DateTime.UtcNow;
            dataTempalte.IsLatest = true;
            dataTempalte.Locked = false;
            dataTempalte.Version = version;
            dataTempalte.FileName = (((JValue)dataTemplate["Title"]).Value).ToString();
            dataTempalte.TeamspaceId = finxContext.TeamspaceId.Value;
            dataTempalte.DataTemplateID = fileId;
            dataTempalte.StoreId = ScriptId;
            dataTempalte.ModifiedBy = finxContext.LoggedInUserId.Value;
            dataTempalte.ModifiedDate = DateTime.UtcNow;
            dataTempalte.FR_FileBlob_DataTemplates = DataTemplateBlob;
            dataTempalte.ScriptId = ScriptId;
            dataTempalte.ScriptVersion = Scriptversion;
            Logger.LogDebug("Exiting");
            return dataTempalte;
        }
        /// <summary>
        /// Result is set to true only when none of the IDs has a script row in the current
        /// teamspace, in any version or state; otherwise it stays at its default of false. The
        /// teamspace comes from the service's own context field.
        /// </summary>
        public async Task<ServiceResponse<bool>> ValidateDeleteItemAsync(Guid[] DataItemIds, Guid libraryId)
        {
            var response = new ServiceResponse<bool>();
            bool isScripts = await iFileInfoScriptRepository.Get(i => (DataItemIds.Contains(i.ScriptId)
               && i.TeamspaceId == finxContext.TeamspaceId)).AnyAsync();
            if (!isScripts)
                response.Result = true;

            return response;
        }
        /// <summary>
        /// Delegates directly to the repository with the IDs as a list.
        /// </summary>
        public async Task<bool> MarkForDeletion(Guid[] Id)
        {
            return await iFileInfoScriptRepository.MarkForDeletion(Id.ToList());
        }
        /// <summary>
        /// The deletion log is written before the repository marks the rows. LogMarkForDeletion as
        /// shown always returns true, so the failure branch is taken whenever the repository
        /// reports false.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeleteSolutionFiles(Guid[] SolutionIDs, Guid libraryId)
        {
            var response = new ServiceResponse<bool>();
            bool markForDelete = await LogMarkForDeletion(SolutionIDs.ToList());
            bool isDeleted = await iFileInfoScriptRepository.MarkForDeletion(SolutionIDs.ToList());
            if (markForDelete && !isDeleted)
            {
                response.Result = false;
                response.ResponseStatus = ResponseStatus.Failure;
                response.Errors.Add(new ErrorModel { ErrorCode = "FileNotFound", Message = "File not found" });
            }
            else
            {
                response.ResponseStatus = ResponseStatus.Success;
                // The else branch is reached here only when isDeleted is true, so a success
                // response carries true.
                response.Result = isDeleted;
            }

            return response;
        }
        /// <summary>
        /// Records each latest script row among the given IDs as a deleted-marked object at
        /// solution level, using its file name. An empty ID list logs nothing and still returns
        /// true.
        /// </summary>
        public async Task<bool> LogMarkForDeletion(List<Guid> ScriptId)
        {
            // The repository result is cast to a List, which throws InvalidCastException if
            // GetAllAsync returns any other collection type.
            var scriptFiles = (List<FR_FileInfo_ScriptFiles>)(await iFileInfoScriptRepository.GetAllAsync(y => ScriptId.Contains(y.ScriptId) && y.IsLatest == true));
            foreach (var file in scriptFiles)
            {
                deletedMarkedObjectsService.LogDeletedMarkedObject(file.ScriptId, ItemLevel.Solution, file.FileName);
            }
            return true;
        }
    }
}
