using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra;
using MelriTro.DAL.Repositories;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra.Models.UG;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Http;

namespace MelriTro.FR.Services
{
    public partial class NewDataItemService : INewDataItemService
    {

        #region Implementation of INewDataItemService

        /// <summary>
        /// Applies a JSON update to a data file's stored properties: custom field ids become field
        /// names, the stored version must match, and the file contents can be replaced. Succeeds
        /// without changes when there is nothing to update.
        /// </summary>
        public async Task<ServiceResponse<bool>> ResubmitSync(FinxContext finxContext, bool triggerWF, JObject JsonObj, System.Guid LibraryId, System.Guid SolutionId, System.Guid dataitemid)
        {
            this.Logger.LogDebug("Entering");
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            try
            {
                string jsonString = JsonConvert.SerializeObject(JsonObj, Formatting.Indented);
                if (!string.IsNullOrEmpty(jsonString))
                {
                    var json = JsonConvert.DeserializeObject<Dictionary<object, object>>(Convert.ToString(jsonString));
                    // The request must have a "Properties" entry; without one this lookup throws
                    // KeyNotFoundException, which is logged and rethrown.
                    var jsonpropobject = JsonConvert.DeserializeObject<Dictionary<string, object>>(Convert.ToString(json["Properties"]));
                    // "Properties" with only one entry, usually just "Version", changes nothing
                    // unless "FileContents" is also present.
                    if ((json.Count > 0 && jsonpropobject.Count > 1) || (json.Count > 0 && json.ContainsKey("FileContents")))
                    {
                        LibraryType type = LibraryType.DataFile;
                        FileProperties fileProperties = await this.filePropertiesService.GetFileProperties(finxContext, SolutionId, type, dataitemid);

                        List<GetPPF> data = (await this.solutionService.GetCustomFieldsForFieldViewtype(finxContext, SolutionId, null)).Result;

                        if (data != null)
                        {
                            // ToList takes a snapshot, so entries can be removed and added in the
                            // loop below without breaking the enumeration.
                            foreach (var item in jsonpropobject.ToList())
                            {
                                foreach (var x in data.Where(x => x.RuntimeId == item.Key))
                                {
                                    // An id is replaced by its field name, and the value is stored
                                    // as a string. If the name is already a key, Add throws.
                                    jsonpropobject.Remove(item.Key);
                                    jsonpropobject.Add(x.name, item.Value?.ToString());
                                }
                            }
                        } 
                        // "Version" is required. Convert.ToInt16 throws if it is missing from the
                        // dictionary, not numeric, or outside the Int16 range.
                        Int16 version = Convert.ToInt16(jsonpropobject["Version"]);
                        MelriTro.DAL.Entities.FR_FileInfo_DataFiles dataFileObj = (MelriTro.DAL.Entities.FR_FileInfo_DataFiles)fileProperties.DbObject;
                        // The stored version must equal the one the client sent. A client holding
                        // an older copy gets Version_Mismatch.
                        if (dataFileObj.Version != version)
                        {
                            throw new FinxException("Version_Mismatch", "Invalid Version");
                        }
                        else
                        {
                            foreach (var item in jsonpropobject)
                            {
                                // "Version" and "RoiLog" control the update and are not file
                                // properties. Every other key must name an existing property, or
                                // the indexer fails.
                                if (item.Key != "Version" && item.Key != "RoiLog")
                                    fileProperties[item.Key].Value = item.Value;
                            }

                            
                            byte[] filecon = null;
                            if (json.ContainsKey("FileContents"))
                            {
                                // The contents arrive as Base64; a malformed string throws
                                // FormatException.
                                filecon = Convert.FromBase64String(json["FileContents"].ToString());
                            }
                            bool isInitialSave = false; ;
                            await this.UpdateDataFileProperties(fileProperties, isInitialSave, filecon);
                        }

                        // The ROI log is written only after the property update has completed, so
                        // a failed update records no log.
                        if (jsonpropobject.ContainsKey("RoiLog"))
                        {
                            var transactionROILogs = JsonConvert.DeserializeObject<List<TransactionROILogs>>(jsonpropobject["RoiLog"].ToString());

                            await this.roiService.AddTransactionRoi(transactionROILogs);
                        }
                    }
                }
            }
            catch (FinxException ex)
            {
                response.ResponseStatus = ResponseStatus.Failure;
                response.Result = false;
                response.Errors = ex.Errors;
                foreach (var error in ex.Errors)
                {
                    this.Logger.LogError(error.ErrorCode, error.Message);
                }

                // The response is filled in and then discarded by the rethrow. Callers only see
                // the exception.
                throw;
            }
            catch (Exception ex)
            {
                response.ResponseStatus = ResponseStatus.Failure;
                response.Result = false;
                response.Errors.Add(new ErrorModel { Message = ex.Message });
                this.Logger.LogError(ex.Message);
                throw;
            }
            finally
            {
                this.Logger.LogDebug("Exiting");
            }

            // Reached only when no exception was thrown. "Exiting" is logged twice here, once by
            // finally and once below.
            response.ResponseStatus = ResponseStatus.Success;
            response.Result = true;
            this.Logger.LogDebug("Exiting");
            return response;
        }
#if FR_OTHER_VERSION // left out: nothing calls it; it uses a GetFileProperties overload, DataFileListItem members and FileRepository that exist nowhere (another version)
        private async Task<ServiceResponse<object>> UpdateDataFileProperties(FinxContext finxContext, Guid LibraryId, Guid SolutionId, Guid ItemId)
        {
            ServiceResponse<object> response = new ServiceResponse<object>();
            DataFileListItem fileProp = await this.filePropertiesService.GetFileProperties(finxContext, SolutionId, ItemId);
            // Loading a fresh Guid gives an empty template. It takes the existing item's id and
            // copied fields, so Set overwrites the stored row with only these fields.
            DataFileListItem newfileProp = await this.filePropertiesService.GetFileProperties(finxContext, SolutionId, Guid.NewGuid());
            newfileProp.ID = ItemId;
            newfileProp.IsEnabled = fileProp.IsEnabled;
            newfileProp.SolutionId = fileProp.SolutionId;
            newfileProp.LibraryType = fileProp.LibraryType;
            newfileProp.Name = fileProp.Name;
            newfileProp.Version = fileProp.Version;
            newfileProp.DataFileName = fileProp.DataFileName;
            newfileProp.DataFileSize = fileProp.DataFileSize;
            newfileProp.DataFileExtension = fileProp.DataFileExtension;
            newfileProp.AzureObjectKey = fileProp.AzureObjectKey;
            newfileProp.CreatedOn = fileProp.CreatedOn;

            MelriTro.DAL.Entities.FR_FileInfo_DataFiles DBEntity = (MelriTro.DAL.Entities.FR_FileInfo_DataFiles)newfileProp.DbObject;
            // The entity key has to match ItemId, or Set would target the template's random id.
            DBEntity.Id = (Guid)newfileProp.ID;
            //Populate DB Entity from Model
            newfileProp.SortTableModel(DBEntity);
            this.FileRepository.Set(DBEntity);
            await  this.FileRepository.DbContext.SaveChangesAsync();

            return response;
        }
#endif
        #endregion
    }
}
