/*
 * Reads versioned script files, script info, input files and supporting documents for a solution,
 * and accepts new script submissions. Each read method wraps its result in a ServiceResponse, with
 * Success when something was found and NotFound plus an error code when it was not. The read
 * methods that check input files and supporting documents first count matching active script rows
 * scoped to the caller's tenant and teamspace, and fetch the document by its own id only when that
 * count is above zero. SubmitSync decodes uploaded file blobs into a dictionary and hands it to
 * SolutionProcessor. SolutionProcessor validates the library and version, builds the script entity
 * with its related files, saves it and can then start a workflow.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.FR.Constant;
namespace MelriTro.FR.Services
{
    public partial class SolutionService: MelriTro.SharedInfra.IServices.FR.ISolutionService
    {
        /// <summary>
        /// Filters script rows by tenant, teamspace, script id and version, and projects each row
        /// to its script files narrowed to ScriptFileId. It takes the file list of the first
        /// matching row and returns that list's first entry, or NotFound when no entry is found.
        /// </summary>
        public async Task<SharedInfra.ServiceResponse<object>> GetInternalScriptFileByIdVersionAsync(
            SharedInfra.FinxContext finxContext,
            Guid LibraryId,
            Guid SolutionId,
            Guid ScriptFileId,
            Int16 Version
            )
        {
            Logger.LogDebug("Entering");
            SharedInfra.ServiceResponse<object> response = new SharedInfra.ServiceResponse<object>();
            
            // The projection runs in the database, so only each file's Id and blob content are
            // loaded, not the whole script entity.
            var internalScript = (await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId
            && x.TeamspaceId == finxContext.TeamspaceId && x.ScriptId == SolutionId && x.Version == Version)
           .Select(y => y.ScriptFiles.Select(b => new SharedInfra.Models.ScriptBlob()
           {
               Id = b.Id,
               FileContent = b.FR_FileBlob_ScriptFiles.FileContent
           }).Where(z => z.Id == ScriptFileId))
            .FirstOrDefaultAsync()).FirstOrDefault();
            if (internalScript != null)
            {
                response.ResponseStatus = SharedInfra.ResponseStatus.Success;
                response.Result = internalScript;
                Logger.LogDebug("Successfully retrieved Internal Script File By Id.");
                Logger.LogDebug("Exiting");
                return response;
            }
            response.ResponseStatus = SharedInfra.ResponseStatus.NotFound;
            response.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
            Logger.LogDebug("Script File does not exists");
            Logger.LogDebug("Exiting");
            return response;
        }
        public SharedInfra.ServiceResponse<object> GetScriptWithInfoOnlyVersionAsync(
            SharedInfra.FinxContext finxContext,
            Guid LibraryId,
            Guid SolutionId,
            Guid ScriptFileId,
            Int16 Version
            )
        {
            Logger.LogDebug("Entering");
            SharedInfra.ServiceResponse<object> response = new SharedInfra.ServiceResponse<object>();

            // The repository call receives the tenant and teamspace ids through .Value, so both
            // must be set on the context; SolutionId is not passed to it.
            ScriptProjectionWithVersionEnt scriptProjWithVersionEnt = iFileInfoScriptRepository.GetScriptWithInfoOnlyVersion(finxContext.TenantId.Value,
                finxContext.TeamspaceId.Value, LibraryId, ScriptFileId, Version);
            if (scriptProjWithVersionEnt != null)
            {
                Logger.LogDebug("Script with given version successfully found");
                response.ResponseStatus = SharedInfra.ResponseStatus.Success;
                response.Result = scriptProjWithVersionEnt;
                Logger.LogDebug("Exiting");
                return response;
            }
            response.ResponseStatus = SharedInfra.ResponseStatus.NotFound;
            response.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
            Logger.LogError("Script File does not exists");

            Logger.LogDebug("Exiting");
            return response;
        }
             
        /// <summary>
        /// Returns an input file only when an active script row with the given library, solution
        /// and version lists it. This guards against reading an input file through a solution or
        /// version it does not belong to.
        /// </summary>
        public async Task<SharedInfra.ServiceResponse<object>> GetSolutionVersionInputfile(SharedInfra.FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid InputFileId, short version)
        {
            Logger.LogDebug("Entering");
            SharedInfra.ServiceResponse<object> response = new SharedInfra.ServiceResponse<object>();
            // The query counts matching rows rather than loading them, so this first round trip is
            // only an existence test.
            var exist = await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId
            && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == LibraryId && x.ScriptId == SolutionId 
            && x.Version == version 
            && x.State == (int)DAL.Entities.Constants.State.Active
            && x.FR_FileInfo_InputFiles.Where(z => z.InputFileID == InputFileId).Count() > 0)
             .CountAsync();

            if (exist>0)
            {
                // The fetch uses only InputFileId, because the count above has already tied that
                // id to this tenant, teamspace, library, solution and version.
                var result = await iFileInfoScriptRepository.GetSolutionInputfile(InputFileId);
                response.ResponseStatus = SharedInfra.ResponseStatus.Success;
                response.Result = result;
                Logger.LogDebug($"Succesfully retrieved Input File for solution with version {version}");
                Logger.LogDebug("Exiting");
                return response;
            }
            response.ResponseStatus = SharedInfra.ResponseStatus.NotFound;
            response.AddError("InputFile_NotFound", "Input Files not found for the solution");
            Logger.LogError("Input Files not found for the solution");
            Logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Works like the versioned lookup below, but requires the row to be flagged IsLatest
        /// instead of matching a version number. A document attached only to an older version
        /// therefore returns NotFound here.
        /// </summary>
        public async Task<SharedInfra.ServiceResponse<object>> GetSolutionSupportingDocument(SharedInfra.FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid SupportingDocumentId)
        {
            Logger.LogDebug("Entering");
            SharedInfra.ServiceResponse<object> response = new SharedInfra.ServiceResponse<object>();
            // The Count() > 0 inside the filter keeps only script rows whose supporting-document
            // collection contains the requested id.
            var exist = await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId
            && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == LibraryId && x.ScriptId == SolutionId
            && x.State == (int)DAL.Entities.Constants.State.Active
            && x.IsLatest == true
            && x.FR_FileInfo_SupportingDocuments.Where(z => z.SupportingDocumentID == SupportingDocumentId).Count() > 0)
             .CountAsync();

            if(exist>0)
            {
                var result = await iFileInfoScriptRepository.GetSolutionSupportingDocument(SupportingDocumentId);
                response.ResponseStatus = SharedInfra.ResponseStatus.Success;
                response.Result = result;
                Logger.LogDebug("Succesfully retrieved Supporting File for solution");
                Logger.LogDebug("Exiting");
                return response;
            }
            response.ResponseStatus = SharedInfra.ResponseStatus.NotFound;
            response.AddError("SupportingDocument_NOT_FOUND", "Supporting Files not found for the solution");
            Logger.LogError("Supporting Files not found for the solution");
            Logger.LogDebug("Exiting");
            return response;

        }
        /// <summary>
        /// Same two-step check and fetch as GetSolutionSupportingDocument, but it is pinned to an
        /// explicit Version instead of the IsLatest row.
        /// </summary>
        public async Task<SharedInfra.ServiceResponse<object>> GetSolutionVersionSupportingDocument(SharedInfra.FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid SupportingDocumentId,short Version)
        {
            Logger.LogDebug("Entering");
            SharedInfra.ServiceResponse<object> response = new SharedInfra.ServiceResponse<object>();
            var exist = await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId
            && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == LibraryId && x.ScriptId == SolutionId
            &&x.Version == Version
            && x.State == (int)DAL.Entities.Constants.State.Active
            && x.FR_FileInfo_SupportingDocuments.Where(z => z.SupportingDocumentID == SupportingDocumentId).Count() > 0)
             .CountAsync();

            if (exist > 0)
            {
                var result = await iFileInfoScriptRepository.GetSolutionSupportingDocument(SupportingDocumentId);
                response.ResponseStatus = SharedInfra.ResponseStatus.Success;
                response.Result = result;
                Logger.LogDebug("Succesfully retrieved Supporting File for solution");
                Logger.LogDebug("Exiting");
                return response;
            }
            response.ResponseStatus = SharedInfra.ResponseStatus.NotFound;
            response.AddError("SupportingDocument_NOT_FOUND", "Supporting Files not found for the solution");
            Logger.LogError("Supporting Files not found for the solution");
            Logger.LogDebug("Exiting");
            return response;

        }
        /// <summary>
        /// Decodes the uploaded blobs and, when the payload carries a non-empty ScriptInfo array,
        /// passes everything to SolutionProcessor. It returns true with Successful status when
        /// processing completes without throwing. If ScriptInfo is missing or empty, nothing is
        /// saved, yet the call still reports success.
        /// </summary>
        public async Task<SharedInfra.ServiceResponse<bool>> SubmitSync(SharedInfra.FinxContext finxContext, bool triggerWF,JObject JsonObj, Guid LibraryId)
        {
            Logger.LogDebug("Entering");

            SharedInfra.ServiceResponse<bool> response = new SharedInfra.ServiceResponse<bool>();
            try
            {
                // Keys are file ids compared case-insensitively, so the processors can look a blob
                // up by an id written in any letter case.
                Dictionary<string, byte[]> FileDictionary = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

                if (JsonObj.ContainsKey("FileContents"))
                {
                    var FileContents = JsonObj["FileContents"];
                    // Each element of FileContents is expected to be an object that carries FileId
                    // and FileBlob; elements that lack either one are skipped.
                    foreach (var item in FileContents)
                    {
                        if (item["FileId"] != null && item["FileBlob"] != null)
                        {
                            // Dictionary.Add throws on a repeated FileId, and ids differing only
                            // in case count as repeats. A FileBlob that is not valid base64 makes
                            // FromBase64String throw a FormatException. Both exceptions reach the
                            // general catch below.
                            FileDictionary.Add(item["FileId"].ToString(), Convert.FromBase64String(item["FileBlob"].ToString()));
                        }
                    }
                }
                if (JsonObj != null)
                {
                    // Only the first ScriptInfo entry is processed later; any further entries are
                    // ignored.
                    if (JsonObj["ScriptInfo"] != null && JsonObj["ScriptInfo"].FirstOrDefault() != null)
                    {
                        await SolutionProcessor(finxContext, JsonObj, FileDictionary, triggerWF, LibraryId);
                    }
                }
            }
            catch (SharedInfra.FinxException e)
            {
                // Both catch blocks fill the response and then rethrow, so the caller receives the
                // exception itself, while the response is returned only on success.
                response.ResponseStatus = SharedInfra.ResponseStatus.Failure;
                response.Result = false;
                response.Errors = e.Errors;
                // The loop logs the same message and exception once for each error in the
                // FinxException, without logging each error's own details.
                foreach (var error in e.Errors)
                {
                    Logger.LogError(e,"Finx Exception occured in Submit Sync");
                }
                Logger.LogDebug("Exiting");
                throw;
            }
            catch (Exception ex)
            {
                response.ResponseStatus = SharedInfra.ResponseStatus.Failure;
                response.Result = false;
                response.Errors.Add(new SharedInfra.ErrorModel { Message = ex.Message });
                Logger.LogError(ex, "Exception occured in submission");
                Logger.LogDebug("Exiting");
                throw;
            }
            response.ResponseStatus = SharedInfra.ResponseStatus.Successful;
            response.Result = true;
            Logger.LogDebug("Solution submitted successfully.");
            Logger.LogDebug("Exiting");
            return response;

        }
        /// <summary>
        /// Runs the submission pipeline in a fixed order: read ScriptInfo, check the target
        /// library, reject any version other than 1, and reject duplicates. It then builds the
        /// script entity, attaches an optional data template, supporting files and input files,
        /// saves, and optionally triggers the workflow. Every validation failure throws a
        /// FinxException before anything is saved.
        /// </summary>
        private async Task SolutionProcessor(SharedInfra.FinxContext finxContext, JObject JsonObj, Dictionary<string, byte[]> FileDictionary, bool triggerWF, Guid LibraryId)
        {
            Logger.LogDebug("Entering");
             
            var ScriptInfo = JsonObj["ScriptInfo"].FirstOrDefault();

            ScriptType scriptType;
            // The TryParse result is not checked, so an unrecognised ScriptType string leaves
            // scriptType at the enum's default value.
            Enum.TryParse(((JValue)ScriptInfo["ScriptType"]).Value.ToString(), out scriptType);
            string Title = ((JValue)ScriptInfo["Title"]).Value.ToString();
            // Convert.ToInt16 throws for a value that is not numeric or lies outside
            // -32768..32767.
            Int16 version = Convert.ToInt16(((JValue)ScriptInfo["Version"]).Value.ToString());
            Guid ScriptId = new Guid(((JValue)ScriptInfo["FileId"]).ToString());
            Guid StoreRefId = LibraryId;
           
            // The library lookup decides both which library types are allowed here and the values
            // later copied onto the entity and the workflow message.
            var LibResponse = libraryServiceNew.GetLibraryByID(finxContext, StoreRefId);
            var Lib = LibResponse.Result;
            // When the lookup returns errors, they are logged one by one and rethrown together as
            // a single FinxException.
            if (LibResponse.Errors.Count == 0)
            {
                // The check passes in two cases: a NormalScript going into a Scripts or
                // PersonalUse library, or a Solution going into a Solutions library. A missing
                // library, or any other pairing, throws Lib_NOT_Exist_OR_TYPE_MISMATCH.
                if (Lib == null || ((scriptType == ScriptType.NormalScript && (Lib.Type == SharedInfra.Constant.LibraryType.Scripts || Lib.Type == SharedInfra.Constant.LibraryType.PersonalUse)) ||
                (scriptType == ScriptType.Solution && (Lib.Type == SharedInfra.Constant.LibraryType.Solutions))) == false)
                {
                    Logger.LogError("Either Library does not exist or Library type does not match the File type, Kindly check and try again.");
                    throw new SharedInfra.FinxException("Lib_NOT_Exist_OR_TYPE_MISMATCH", "Either Library does not exist or Library type does not match the File type, Kindly check and try again.");
                }
            }
            else
            {
                foreach (var error in LibResponse.Errors)
                {
                    Logger.LogError($"Finx Exception occured: ErrordCode - {error.ErrorCode}, Exception - {error.Message}");
                }
                throw new SharedInfra.FinxException(LibResponse.Errors);
            }
            // A submission always creates a first version, so any other version number is rejected
            // as Invalid_Version.
            if (version == 1)
            {
                // An active file in the same library counts as a duplicate if it matches either
                // the title or the script id. For example, a new id that reuses an existing title
                // is still rejected.
                var fileExist = iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId
                && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == StoreRefId && x.State == (int)DAL.Entities.Constants.State.Active
                && (x.FileName == Title || x.ScriptId == ScriptId)).FirstOrDefault();
                if (fileExist != null)
                {
                    Logger.LogError("FileName or FileId already exists");
                    throw new SharedInfra.FinxException("ID_Duplicate_File_Submission", "FileName or FileId already exists");
                }
            }
            else
            {
                Logger.LogError("Script File Version is Invalid");
                throw new SharedInfra.FinxException("Invalid_Version", "Script File Version is Invalid");
            }
            // ScriptProcessor builds the entity that the later steps attach their related files
            // to.
            var fR_FileInfo_Script = ScriptProcessor(finxContext, JsonObj, FileDictionary, Lib);

            // HasValues skips a Data_Templates key that is present but empty, so the template
            // processor never runs on an empty section.
            if (JsonObj.ContainsKey("Data_Templates") && JsonObj["Data_Templates"].HasValues)
            {
                var fR_FileInfo_DataTemplate = DataTemplateProcessor(finxContext, JsonObj, FileDictionary);
                fR_FileInfo_Script.DataTemplate = fR_FileInfo_DataTemplate;

                // The template's name and store id are copied onto the script as plain columns,
                // alongside the navigation property set just above.
                fR_FileInfo_Script.DataTemplateName = fR_FileInfo_DataTemplate.FileName;
                fR_FileInfo_Script.DataTemplateStoreId = fR_FileInfo_DataTemplate.StoreId;
            }
            if (JsonObj.ContainsKey("SupportingFiles"))
            {
                var fR_FileInfo_SupportingDocument = SupportingFilesProcessor(finxContext, FileDictionary, JsonObj);
                fR_FileInfo_Script.FR_FileInfo_SupportingDocuments = fR_FileInfo_SupportingDocument;
                foreach (string strName in fR_FileInfo_SupportingDocument.Select(x=>x.FileName))
                { 
                    // SupportingDocs builds a comma-separated list of names; for example, "a.pdf"
                    // then "b.docx" gives "a.pdf,b.docx". The first name is taken as-is while the
                    // value is still null.
                    fR_FileInfo_Script.SupportingDocs = (fR_FileInfo_Script.SupportingDocs == null)? strName: fR_FileInfo_Script.SupportingDocs + "," + strName;
                }

            }
            if (JsonObj.ContainsKey("InputFiles"))
            {
                var fR_FileInfo_InputFile = InputFilesProcessor(finxContext, FileDictionary, JsonObj);
                fR_FileInfo_Script.FR_FileInfo_InputFiles = fR_FileInfo_InputFile;
                foreach (string strName in fR_FileInfo_InputFile.Select(x=>x.FileName))
                { 
                    // InputFiles is built the same way as SupportingDocs, as a comma-joined list
                    // of the input-file names.
                    fR_FileInfo_Script.InputFiles = (fR_FileInfo_Script.InputFiles == null)? strName: fR_FileInfo_Script.InputFiles + "," + strName;
                }
            }
            // The script takes the library's ChildSSID before it is added, so the saved row
            // carries the library's value.
            fR_FileInfo_Script.SSID = Lib.ChildSSID;
            iFileInfoScriptRepository.Add(fR_FileInfo_Script);
            // Saving happens before the workflow trigger. If the trigger fails, the script row is
            // already stored and the exception still reaches SubmitSync.
            await iFileInfoScriptRepository.SaveChangesAsync();
            if (triggerWF)
            {
                Logger.LogDebug("Workflow trigger called");
                // The message combines library details (store workflow type, name, type, tenant,
                // teamspace) with details from the saved script and the calling user.
                SharedInfra.Models.ScriptMessageModel scriptMsgModel = new SharedInfra.Models.ScriptMessageModel();
                scriptMsgModel.StoreId = fR_FileInfo_Script.StoreId;
                scriptMsgModel.StoreWorkFlowType = Lib.workFlowType;
                scriptMsgModel.StoreName = Lib.Name;
                // LoggedInUserId and ReviewerId are read through .Value, so both must have a value
                // whenever triggerWF is true.
                scriptMsgModel.CreatedBy = finxContext.LoggedInUserId.Value;
                scriptMsgModel.TeamspaceId = Lib.TeamspaceId;
                scriptMsgModel.TenantId = Lib.TenantId;
                scriptMsgModel.LibraryType = Lib.Type;
                scriptMsgModel.ScriptFileID = fR_FileInfo_Script.ScriptId;
                scriptMsgModel.ReviewerId = fR_FileInfo_Script.ReviewerId.Value;
                scriptMsgModel.FileName = fR_FileInfo_Script.FileName;
                await TriggerWF(JsonObj, scriptMsgModel, fR_FileInfo_Script);
            }
            Logger.LogDebug("Exiting");
        }
    }
}
