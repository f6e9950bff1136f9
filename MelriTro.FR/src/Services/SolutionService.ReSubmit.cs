/*
 * Reads a solution's data template, applies a resubmitted solution or template sent as JSON, and
 * lists solutions for apps. ReSubmitSync decodes the base64 file blobs into a dictionary keyed by
 * file id. It then passes the JSON and that dictionary to UpdateSolutionProcessor. That method
 * checks the library type and requires the submitted version to be exactly one above the latest
 * active record. It builds a new record, marks the old one as not latest, saves both in one call,
 * and can then trigger a workflow. The two listing methods project repository rows into
 * SolutionInfo and differ in the teamspace argument and in how many fields they fill.
 */
using AutoMapper;
using Microsoft.AspNet.OData.Query;
using Microsoft.Extensions.Logging;
using Microsoft.OData.UriParser;

using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.FR.Constant;
using MelriTro.QMS;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Services;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.FR.Services
{
    public partial class SolutionService : ISolutionService
    {
        /// <summary>
        /// Finds the DataTemplateID of the latest active script that matches the context's tenant
        /// and teamspace, the library (StoreId) and the solution id. It then loads that template by
        /// id. NotFound is returned both when no script row matches and when the matching row has a
        /// null DataTemplateID.
        /// </summary>
        public async Task<ServiceResponse<object>> GetSolutionDataTemplate(FinxContext finxContext, Guid LibraryId, Guid SolutionId)
        {
            this.Logger.LogDebug("Entering");
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>();
            Guid? dataTemplateId = await this.iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == LibraryId && x.ScriptId == SolutionId && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active).Select(x => x.DataTemplateID).FirstOrDefaultAsync();
            if (dataTemplateId.HasValue)
            {
                // Success is reported even if this lookup returns null, which is why the log line
                // below uses a null-conditional ToString.
                var response = this.iFileInfoScriptRepository.GetDataTemplateById(finxContext.TenantId.Value, finxContext.TeamspaceId.Value, SolutionId, dataTemplateId.Value);
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = response;
                this.Logger.LogInformation("Result of GetSolution for Submit: " + response?.ToString());
                this.Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            serviceResponse.ResponseStatus = ResponseStatus.NotFound;
            serviceResponse.AddError("DataTemplate_DoesNotExists", "Data Template does not exists");
            this.Logger.LogError("Data Template does not exists");
            this.Logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// Errors surface to the caller as exceptions, because both catch blocks rethrow. On
        /// success it returns Updated with true. That includes the case where ScriptInfo is absent
        /// or empty and nothing is changed.
        /// </summary>
        public async Task<ServiceResponse<bool>> ReSubmitSync(FinxContext finxContext, bool triggerWF, JObject JsonObj, Guid LibraryId)
        {
            this.Logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            try
            {
                // The case-insensitive comparer lets the processors find blobs whatever the case
                // of the file id, so "ABC" and "abc" are the same key. A duplicate FileId makes
                // Add throw, and an invalid base64 blob throws FormatException; both are rethrown
                // below.
                Dictionary<string, byte[]> FileDictionary = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
                // JsonObj must be non-null here. Entries missing either FileId or FileBlob are
                // skipped rather than rejected.
                if (JsonObj.ContainsKey("FileContents"))
                {
                    var FileContents = JsonObj["FileContents"];
                    foreach (var item in FileContents)
                    {
                        if (item["FileId"] != null && item["FileBlob"] != null)
                        {
                            FileDictionary.Add(item["FileId"].ToString(), Convert.FromBase64String(item["FileBlob"].ToString()));
                        }
                    }
                }

                // Only the first element of the ScriptInfo array is used, so the array must hold
                // at least one element for any update to happen.
                if (JsonObj != null && JsonObj["ScriptInfo"] != null && JsonObj["ScriptInfo"].FirstOrDefault() != null)
                {
                    await this.UpdateSolutionProcessor(finxContext, JsonObj, FileDictionary, triggerWF, LibraryId);
                }
            }
            catch (FinxException ex)
            {
                serviceResponse.ResponseStatus = ResponseStatus.CriticalError;
                serviceResponse.Result = false;
                serviceResponse.Errors = ex.Errors;
                foreach (ErrorModel error in ex.Errors) this.Logger.LogError(error.ErrorCode, error.Message);
                this.Logger.LogDebug("Exiting ReSubmitSync");
                throw;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseStatus = ResponseStatus.CriticalError;
                serviceResponse.Result = false;
                serviceResponse.Errors.Add(new ErrorModel { Message = ex.Message });
                this.Logger.LogError(ex, ex.Message);
                this.Logger.LogDebug("Exiting");
                throw;
            }
            serviceResponse.ResponseStatus = ResponseStatus.Updated;
            serviceResponse.Result = true;
            this.Logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// Validates the request against the library and the current latest record before building
        /// anything. Every failure is thrown as a FinxException, so no changes are saved.
        /// </summary>
        private async Task UpdateSolutionProcessor(FinxContext finxContext, JObject JsonObj, Dictionary<string, byte[]> FileDictionary, bool triggerWF, Guid LibraryId)
        {
            this.Logger.LogDebug("Entering");
            var ScriptInfo = JsonObj["ScriptInfo"].FirstOrDefault();
            // An unparseable ScriptType leaves scriptType at the enum's default value, and that
            // value then has to pass the library type check below.
            Enum.TryParse<ScriptType>(((JValue)ScriptInfo["ScriptType"]).Value.ToString(), out ScriptType scriptType);
            // FileId must be a GUID string, or the Guid constructor throws FormatException.
            Guid ScriptId = new Guid(((JValue)ScriptInfo["FileId"]).ToString());
            Guid StoreRefId = LibraryId;

            string Title = ((JValue)ScriptInfo["Title"]).Value.ToString();

            var LibResponse = this.libraryServiceNew.GetLibraryByID(finxContext, StoreRefId);
            var Lib = LibResponse.Result;
            // Version is parsed as a 16-bit integer. A non-numeric or out-of-range value throws
            // before any check runs.
            short version = Convert.ToInt16(((JValue)ScriptInfo["Version"]).Value.ToString());
            if (LibResponse.Errors.Count == 0)
            {
                // The only accepted pairs are a Solution in a Solutions or SolutionsLibrary
                // library and a Template in a Templates library. Any other pair, or a missing
                // library, is rejected.
                if ((Lib == null) || !(((scriptType == ScriptType.Solution) && (Lib.Type == LibraryType.Solutions || Lib.Type == LibraryType.SolutionsLibrary))
                    || ((scriptType == ScriptType.Template) && (Lib.Type == LibraryType.Templates))))
                {
                    this.Logger.LogError("Either Library does not exist or Library type does not match the File type, Kindly check and try again.");
                    throw new FinxException("Lib_NOT_Exist_OR_TYPE_MISMATCH", "Either Library does not exist or Library type does not match the File type, Kindly check and try again.");

                }
            }
            else
            {
                // Every error from the library lookup is logged, then all of them are rethrown
                // together as one FinxException.
                LibResponse.Errors.ForEach(error =>
                {
                    this.Logger.LogError("Error occurred on fetching library by Id. Execption: " + error.Message);
                });
                throw new FinxException(LibResponse.Errors);
            }
            // Title must equal the stored FileName of the current latest active record for this
            // script and library, otherwise the request is treated as not found.
            var script = await this.iFileInfoScriptRepository.Get(x => x.ScriptId == ScriptId && x.FileName == Title && x.StoreId == StoreRefId && x.IsLatest == true && x.State == (int)DAL.Entities.Constants.State.Active).FirstOrDefaultAsync();
            if (script == null)
            {
                this.Logger.LogError("Script File does not exists");
                throw new FinxException("ScriptFile_NOT_FOUND", "Script File does not exists");
            }
            // Optimistic version check. If the stored version is 3, only a submitted version of 4
            // passes; 3 or 5 is rejected.
            if (version != Convert.ToInt16(script.Version + 1))
            {
                this.Logger.LogError("Script File Version mismatch");
                throw new FinxException("Version_Mismatch", "Script File Version mismatch");
            }
            var FR_FileInfo_Script = this.ScriptProcessor(finxContext, JsonObj, FileDictionary, Lib);
            // This flag change and the new record are both persisted by the single
            // SaveChangesAsync below. An exception from any processor before that point therefore
            // writes nothing.
            script.IsLatest = false;
            // An empty Data_Templates value is skipped, just like a missing key.
            if (JsonObj.ContainsKey("Data_Templates") && JsonObj["Data_Templates"].HasValues)
            {
                this.Logger.LogDebug("Data templates key found in Json object");
                var FR_FileInfo_DataTemplate = this.DataTemplateProcessor(finxContext, JsonObj, FileDictionary);
                FR_FileInfo_Script.DataTemplate = FR_FileInfo_DataTemplate;
                FR_FileInfo_Script.DataTemplateName = FR_FileInfo_DataTemplate.FileName;
                FR_FileInfo_Script.DataTemplateStoreId = FR_FileInfo_DataTemplate.StoreId;
            }
            if (JsonObj.ContainsKey("SupportingFiles"))
            {
                this.Logger.LogDebug("Supporting Files key found in Json object");
                var FR_FileInfo_SupportingDocuments = this.SupportingFilesProcessor(finxContext, FileDictionary, JsonObj);
                FR_FileInfo_Script.FR_FileInfo_SupportingDocuments = FR_FileInfo_SupportingDocuments;
                // Builds a comma-separated list of names. When SupportingDocs starts as null,
                // files "a.pdf" and "b.xlsx" give "a.pdf,b.xlsx". Otherwise each name is appended
                // after the existing value with a comma.
                foreach (var item in FR_FileInfo_SupportingDocuments.Select(x => x.FileName))
                {
                    FR_FileInfo_Script.SupportingDocs = FR_FileInfo_Script.SupportingDocs == null ? item : FR_FileInfo_Script.SupportingDocs + "," + item;
                }
            }
            if (JsonObj.ContainsKey("InputFiles"))
            {
                this.Logger.LogDebug("Input Files key found in Json object");
                var FR_FileInfo_InputFiles = this.InputFilesProcessor(finxContext, FileDictionary, JsonObj);
                FR_FileInfo_Script.FR_FileInfo_InputFiles = FR_FileInfo_InputFiles;
                foreach (var item in FR_FileInfo_InputFiles.Select(x => x.FileName))
                {
                    // Same joining rule as SupportingDocs, applied to the input file names.
                    FR_FileInfo_Script.InputFiles = FR_FileInfo_Script.InputFiles == null ? item : FR_FileInfo_Script.InputFiles + "," + item;
                }
            }
            // The new record takes its SSID from the library's ChildSSID.
            FR_FileInfo_Script.SSID = Lib.ChildSSID;
            this.iFileInfoScriptRepository.Update(script);
            this.iFileInfoScriptRepository.Add(FR_FileInfo_Script);
            await this.iFileInfoScriptRepository.SaveChangesAsync();
            // The workflow starts only after the save, so the new record already exists when
            // TriggerWF runs. An exception from TriggerWF surfaces after the data is already
            // committed.
            if (triggerWF)
            {
                this.Logger.LogDebug("Workflow is triggered");
                var scriptMsgModel = new ScriptMessageModel();
                scriptMsgModel.StoreId = FR_FileInfo_Script.StoreId;
                scriptMsgModel.StoreWorkFlowType = Lib.workFlowType;
                scriptMsgModel.StoreName = Lib.Name;
                // LoggedInUserId here and ReviewerId below are read with .Value. A missing user or
                // reviewer therefore throws InvalidOperationException after the save has already
                // happened.
                scriptMsgModel.CreatedBy = finxContext.LoggedInUserId.Value;
                scriptMsgModel.TeamspaceId = Lib.TeamspaceId;
                scriptMsgModel.TenantId = Lib.TenantId;
                scriptMsgModel.LibraryType = Lib.Type;
                scriptMsgModel.ScriptFileID = FR_FileInfo_Script.ScriptId;
                scriptMsgModel.ReviewerId = FR_FileInfo_Script.ReviewerId.Value;
                scriptMsgModel.FileName = FR_FileInfo_Script.FileName;
                await this.TriggerWF(JsonObj, scriptMsgModel, FR_FileInfo_Script);
            }
            this.Logger.LogDebug("Exiting");
        }
        /// <summary>
        /// Passes null as the teamspace argument, whereas GetAppSolutions passes the context's
        /// teamspace. Only the library name, teamspace, file id and title are filled in.
        /// </summary>
        public ServiceResponse<IQueryable<SolutionInfo>> GetAllAppsSolutions(FinxContext finxContext)
        {
            this.Logger.LogDebug("Entering");
            var result = new ServiceResponse<IQueryable<SolutionInfo>>();
            // LoggedInUserId and TenantId must be set on the context, since .Value throws on null.
            var AllAppSolutions = this.iFileInfoScriptRepository.getAllAppsSolutions(finxContext.LoggedInUserId.Value, null, finxContext.TenantId.Value).Select(x => new SolutionInfo
            {
                LibraryName = x.LibraryName,
                TeamspaceId = x.scriptFiles.TeamspaceId,
                FileId = x.scriptFiles.ScriptId,
                Title = x.scriptFiles.FileName
            }).AsQueryable();
            result.Result = AllAppSolutions;
            result.ResponseStatus = ResponseStatus.Success;
            this.Logger.LogDebug("Exiting");
            return result;
        }
        /// <summary>
        /// Same query as GetAllAppsSolutions, restricted by the context's teamspace, which must be
        /// set. It also fills library type, store id, modified date and status.
        /// </summary>
        public ServiceResponse<IQueryable<SolutionInfo>> GetAppSolutions(FinxContext finxContext)
        {
            this.Logger.LogDebug("Entering");
            var result = new ServiceResponse<IQueryable<SolutionInfo>>();
            var AllAppSolutions = this.iFileInfoScriptRepository.getAllAppsSolutions(finxContext.LoggedInUserId.Value, finxContext.TeamspaceId.Value, finxContext.TenantId.Value).Select(x => new SolutionInfo
            {
                LibraryName = x.LibraryName,
                TeamspaceId = x.scriptFiles.TeamspaceId,
                libraryType = (MelriTro.SharedInfra.Constant.LibraryType)x.LibraryType,
                FileId = x.scriptFiles.ScriptId,
                StoreId = x.scriptFiles.StoreId,
                Title = x.scriptFiles.FileName,
                ModifiedDate = x.scriptFiles.ModifiedDate,
                Status = x.scriptFiles.Status
            }).AsQueryable();
            result.Result = AllAppSolutions;
            result.ResponseStatus = ResponseStatus.Success;
            this.Logger.LogDebug("Exiting");
            return result;
        }
    }
}
