/*
 * Reads and updates metadata on script file records in iFileInfoScriptRepository. Every lookup is
 * scoped to the tenant and teamspace in finxContext and to the latest row in the PendingForSync
 * state. Results are wrapped in a ServiceResponse, and a missing record is reported as FAIL with a
 * "ScriptFile_NOT_FOUND" error. The update methods copy a fixed set of dictionary keys onto the
 * entity, stamp the modifier and UTC time, then save. The custom-field method deserializes a JSON
 * list stored on the record and filters it by a view type parsed from a string.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using Microsoft.AspNet.OData;
using System.Net.Http.Headers;
using System.Transactions;
using MelriTro.SharedInfra.IServices.FR;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using MelriTro.SharedInfra.Enums;
using MelriTro.Auth;
using MelriTro.SharedInfra.Models;
using Newtonsoft.Json;
using MelriTro.FR;
using System.Linq.Expressions;
using Microsoft.CodeAnalysis;

namespace MelriTro.FR.Services
{
    public partial class SolutionService : ISolutionService
    {
        /// <summary>
        /// Returns SUCCESS even when nothing matches, leaving Result null, so callers must check
        /// Result themselves. SingleOrDefaultAsync throws if more than one row matches, so the
        /// query relies on at most one latest PendingForSync row per store and script.
        /// </summary>
        public async Task<ServiceResponse<object>> GetScriptDbObject(Guid StoreId, Guid FileId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>();
            var Response = await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == StoreId && x.ScriptId == FileId && x.IsLatest == true && x.State == FileOrFolderState.PendingForSync).SingleOrDefaultAsync();

            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
            serviceResponse.Result = Response;
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Only the keys Comments, SystemUsageLevel and ReviewerId are read, and any other key is
        /// ignored. Keys are matched with the dictionary's own comparer, which is case-sensitive
        /// for a default Dictionary.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateScriptFileMetadata(Guid StoreId, Guid ScriptId,Dictionary<string,string> metaData)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            var Response = await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == StoreId && x.ScriptId == ScriptId && x.IsLatest == true && x.State == FileOrFolderState.PendingForSync).SingleOrDefaultAsync();
            if (Response != null)
            {
                if (metaData.ContainsKey("Comments")) { Response.Comments = metaData["Comments"]; }
                // Convert.ToByte accepts 0 to 255. A value such as "300" throws OverflowException
                // and "abc" throws FormatException, both before Update, so nothing is saved.
                if (metaData.ContainsKey("SystemUsageLevel")) { Response.SystemUsageLevel = Convert.ToByte(metaData["SystemUsageLevel"]); }
                // A malformed GUID string throws FormatException here, again before any change is
                // saved.
                if (metaData.ContainsKey("ReviewerId")) { Response.ReviewerId = new Guid(metaData["ReviewerId"]); }
                // These stamps are set whenever the record is found, so an empty dictionary still
                // updates ModifiedBy and ModifiedDate.
                Response.ModifiedBy = finxContext.LoggedInUserId;
                Response.ModifiedDate = DateTime.UtcNow;
           
                iFileInfoScriptRepository.Update(Response);
                // Update only marks the entity as changed; this call is what writes it to the
                // database.
                await iFileInfoScriptRepository.SaveChangesAsync();
                Logger.LogDebug("Task updated sucessfully");
                serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
                serviceResponse.Result = true;
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.FAIL;
                serviceResponse.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
                Logger.LogError("Script File does not exists");
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
        }
        /// <summary>
        /// Same flow as UpdateScriptFileMetadata, except the filter has no StoreId condition. The
        /// script is matched by tenant, teamspace and ScriptId only, so SingleOrDefaultAsync throws
        /// if that script has a latest pending row in more than one store.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateTaskScriptMetadata(Guid StoreId, Guid ScriptId, Dictionary<string, string> metaData)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            var Response = await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.ScriptId == ScriptId && x.IsLatest == true && x.State == FileOrFolderState.PendingForSync).SingleOrDefaultAsync();
            if (Response != null)
            {
                if (metaData.ContainsKey("Comments")) { Response.Comments = metaData["Comments"]; }
                if (metaData.ContainsKey("SystemUsageLevel")) { Response.SystemUsageLevel = Convert.ToByte(metaData["SystemUsageLevel"]); }
                if (metaData.ContainsKey("ReviewerId")) { Response.ReviewerId = new Guid(metaData["ReviewerId"]); }
                Response.ModifiedBy = finxContext.LoggedInUserId;
                Response.ModifiedDate = DateTime.UtcNow;
                
                iFileInfoScriptRepository.Update(Response);
                await iFileInfoScriptRepository.SaveChangesAsync();
                Logger.LogDebug("Task updated sucessfully");
                serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
                serviceResponse.Result = true;
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.FAIL;
                serviceResponse.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
                Logger.LogError("Script File does not exists");
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
        }
        /// <summary>
        /// Runs synchronously by blocking on the GetSingle task's Result. It filters with the
        /// finxContext parameter, which hides the class member of the same name. FileAsAttachment
        /// is nullable, and .Value throws InvalidOperationException when it holds no value.
        /// </summary>
        public bool CheckAttachmentAsync(MelriTro.SharedInfra.FinxContext finxContext, Guid storeId, Guid scriptID)
        {
            Logger.LogDebug("Entering");
            bool fileinfo = iFileInfoScriptRepository.GetSingle(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == storeId && x.ScriptId == scriptID && x.IsLatest == true && x.State == FileOrFolderState.PendingForSync).Result.FileAsAttachment.Value;
            Logger.LogDebug("Exiting");
            return fileinfo;
        }
        /// <summary>
        /// Reads TenantId.Value and TeamspaceId.Value from the passed context, so a context with
        /// either id null throws InvalidOperationException before the repository is called.
        /// </summary>
        public ServiceResponse<object> GetSolutionWithoutContentByIdAsync(MelriTro.SharedInfra.FinxContext finxContext, Guid LibraryId, Guid SolutionId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>();
            ScriptProjectionWithoutContentEnt fileinfo = iFileInfoScriptRepository.GetSolutionWithoutContentByIdAsync(finxContext.TenantId.Value, finxContext.TeamspaceId.Value, LibraryId, SolutionId);
            if (fileinfo != null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
                serviceResponse.Result = fileinfo;
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.FAIL;
                serviceResponse.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
                Logger.LogError("Script File does not exists");
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
        }

        /// <summary>
        /// fieldviewtype is dynamic, so string.IsNullOrEmpty and Enum.TryParse are bound at
        /// runtime. A value that is not a string fails that binding and throws.
        /// </summary>
        public async Task<ServiceResponse<List<GetPPF>>> GetCustomFieldsForFieldViewtype(FinxContext finxContext, System.Guid SolutionId, dynamic fieldviewtype)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<List<GetPPF>> serviceResponse=new ServiceResponse<List<GetPPF>>();
            // If the record exists but PropertyPromotionMetadata is null or empty, no branch below
            // sets ResponseStatus or Result. The response then keeps whatever defaults
            // ServiceResponse constructs.
            List<GetPPF> GetPPF = null;
            var ScriptFile= await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.ScriptId == SolutionId && x.IsLatest == true && x.State == FileOrFolderState.PendingForSync).SingleOrDefaultAsync();
            if(ScriptFile!=null)
            {
                string PPF=ScriptFile.PropertyPromotionMetadata;
                if (!string.IsNullOrEmpty(PPF))
                {
                    // The stored JSON must be an array of PropertyPromotionFields; malformed JSON
                    // throws from the deserializer and is not caught here.
                    List<PropertyPromotionFields> ScriptPPF = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PropertyPromotionFields>>(PPF);
                    if (!string.IsNullOrEmpty(fieldviewtype))
                    {
                        MelriTro.SharedInfra.Enums.EnumFieldViewtype Newfieldviewtype;
                        // Parsing ignores case, so "Sync" and "SYNC" both give sync. A numeric
                        // string such as "7" also parses even if no member has that value. None of
                        // the three branches then matches, and the result is SUCCESS with a null
                        // Result.
                        var parse = Enum.TryParse(fieldviewtype, true, out Newfieldviewtype);
                        if (parse)
                        {
                            if (Newfieldviewtype == EnumFieldViewtype.sync)
                            {
                                // Each branch copies the same nine properties and differs only in
                                // the flag it filters on. For example, fields A (sync true) and B
                                // (displayTask true only) with view type "sync" yield just A.
                                GetPPF = ScriptPPF.Where(db => db.sync == true).Select(db => new MelriTro.SharedInfra.Models.GetPPF() { name = db.name, RuntimeId = db.RuntimeId, sync = db.sync, maxLength = db.maxLength, displayContent = db.displayContent, displayTask = db.displayTask, value = db.value, dataType = db.dataType, required = db.required }).ToList();
                            }
                            else if (Newfieldviewtype == EnumFieldViewtype.displayContent)
                            {
                                GetPPF = ScriptPPF.Where(db => db.displayContent == true).Select(db => new MelriTro.SharedInfra.Models.GetPPF() { name = db.name, RuntimeId = db.RuntimeId, sync = db.sync, maxLength = db.maxLength, displayContent = db.displayContent, displayTask = db.displayTask, value = db.value, dataType = db.dataType, required = db.required }).ToList();
                            }
                            else if (Newfieldviewtype == EnumFieldViewtype.displayTask)
                            {
                                GetPPF = ScriptPPF.Where(db => db.displayTask == true).Select(db => new MelriTro.SharedInfra.Models.GetPPF() { name = db.name, RuntimeId = db.RuntimeId, sync = db.sync, maxLength = db.maxLength, displayContent = db.displayContent, displayTask = db.displayTask, value = db.value, dataType = db.dataType, required = db.required }).ToList();
                            }
                            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
                            serviceResponse.Result = GetPPF;
                        }
                        else
                        {
                            // An unparseable view type, such as "grid", is reported as VALIDATION
                            // and Result stays null.
                            serviceResponse.ResponseStatus = ResponseStatus.VALIDATION;
                            serviceResponse.AddError("FieldViewtype_IS_INVALID", "Field View Type is Invalid");
                        }
                    }
                    else
                    {
                        // With no view type given, every stored field is returned unfiltered.
                        serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
                        GetPPF = ScriptPPF.Select(db => new MelriTro.SharedInfra.Models.GetPPF() { name = db.name, RuntimeId = db.RuntimeId, sync = db.sync, maxLength = db.maxLength, displayContent = db.displayContent, displayTask = db.displayTask, value = db.value, dataType = db.dataType, required = db.required }).ToList();
                        serviceResponse.Result = GetPPF;
                    }
                }
            }
            else
            {
                // No matching record: FAIL with the not-found error, and Result stays null.
                serviceResponse.ResponseStatus = ResponseStatus.FAIL;
                serviceResponse.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }


    }
}
