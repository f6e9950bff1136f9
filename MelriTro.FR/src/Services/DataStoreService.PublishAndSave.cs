/*
 * Publishes schema templates for a solution and saves, versions and reads its reference data,
 * using the tenant, teamspace and user held in the shared context. PublishRFQTemplate finds the
 * latest matching script file, stores the schema blob, builds a data template row through
 * AddDataTemplateFileInfo and saves both in one call. Save adds or updates the reference data row
 * for a script and store and raises its version. Both start a notification email only after their
 * save succeeds. The read methods return the latest row's data or version, a version check, or the
 * visible schema columns, and three overloads resolve a teamspace and store before calling
 * GetDataValues.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.IS;

namespace MelriTro.FR.Services
{
    public partial class DataStoreService : SharedInfra.IServices.IDataStoreService
    {
        //Add File Info for Data Template
        private DAL.Entities.FR_FileInfo_DataTemplates AddDataTemplateFileInfo(FinxContext context, string fileName, Guid StoreRefId, DAL.Entities.FR_FileBlob_DataTemplates fR_FileBlob_DataTemplate, bool isRevision, Guid scriptID, Guid DataTemplateID, Int16 scriptVersion, DAL.Entities.FR_FileInfo_DataTemplates Data_TemplateOld)
        {
            Logger.LogDebug("Entering");
            // Builds the row but does not store it; the caller must add it to the repository and
            // save. Each context .Value read throws InvalidOperationException when the context has
            // no tenant, teamspace or logged-in user.
            DAL.Entities.FR_FileInfo_DataTemplates Fr_FileInfo = new DAL.Entities.FR_FileInfo_DataTemplates()
            {
                TenantId = context.TenantId.Value,
                CreatedBy = context.LoggedInUserId.Value,
                CreatedDate = System.DateTime.UtcNow,
                IsLatest = true,
                Locked = false,
                Version = scriptVersion,
                FileName = fileName,
                TeamspaceId = context.TeamspaceId.Value,
                DataTemplateID = DataTemplateID,
                StoreId = scriptID,
                ModifiedBy = context.LoggedInUserId.Value,
                ModifiedDate = System.DateTime.UtcNow,
                FR_FileBlob_DataTemplates = fR_FileBlob_DataTemplate,
                ScriptId = scriptID,
                ScriptVersion = scriptVersion                
            };
            // PublishRFQTemplate passes true when the looked-up version is above 1. The script id
            // and version then come from the previous latest row instead of the arguments, so
            // Data_TemplateOld must not be null on this path.
            if (isRevision)
            {
                Fr_FileInfo.ScriptId = Data_TemplateOld.ScriptId;
                Fr_FileInfo.ScriptVersion = Data_TemplateOld.ScriptVersion;
            }
            Logger.LogDebug("Exiting");
            return Fr_FileInfo;
        }
        public async Task<ServiceResponse<bool>> PublishRFQTemplate(PublishSchemaPost publishSchema, Guid libraryId, HttpContext CurrentHttpContext)
        {
            // Returns Success only when a latest script file matches the name and solution and the
            // schema data is non-empty; every other path returns BadRequest with Result false.
            Logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();


            // These defaults are replaced by the out values of the latest template lookup before
            // they are used.
            short version = 1;
            Guid refDataTemplateID = Guid.Empty;
            // A null Title falls back to FileName, but an empty Title is still used. If both are
            // null, the Trim call in the query below throws.
            string fileName = publishSchema.Title == null ? publishSchema.FileName : publishSchema.Title;
            // The teamspace id is the key the repository uses to find the previous template under
            // this file name.
            Guid? schemaGUID = finxContext.TeamspaceId;

            // Get script file
            DAL.Entities.FR_FileInfo_ScriptFiles solution = await
            iFileInfoScriptRepository.GetSingle(d => d.TeamspaceId == finxContext.TeamspaceId && d.IsLatest
            && d.StoreId == libraryId && d.FileName == fileName.Trim() &&
            d.ScriptId == publishSchema.SolutionId);

            // No matching script file sends control to the else branch and a BadRequest.
            if (solution != null)
            {
                ReferenceDataNotification referenceDataNotification = new ReferenceDataNotification()
                {
                    SchemaName = solution.FileName,
                    LibraryId = solution.StoreId
                };

                Guid schemaFileBlobGuid;
                // Schema data that is present but empty skips this block and reaches the
                // BadRequest after it.
                if (publishSchema.SchemaMessageData != null && publishSchema.SchemaMessageData.Length > 0)
                {
                    // create and save schema file information in DB
                    DAL.Entities.FR_FileBlob_DataTemplates schemaFileBlob = new DAL.Entities.FR_FileBlob_DataTemplates()
                    {
                        FileContent = publishSchema.SchemaMessageData
                    };
                    // The blob is added separately, and the info row built below also points at
                    // the same blob object through its navigation property.
                    schemaFileBlobGuid = iFileInfoDataRepository.AddSchemaFileBlob(schemaFileBlob);

                    // The out values drive the next step. For example, a returned version of 1
                    // gives a non-revision row carrying solution.ScriptId, while a returned
                    // version of 2 copies the script id and version from schemaFileInfoOld. The
                    // returned version also becomes the new row's Version.
                    DAL.Entities.FR_FileInfo_DataTemplates schemaFileInfoOld = iFileInfoDataRepository.GetLatestDataTemplatesFileInfoBySchemaGUID(schemaGUID, fileName, out version, out refDataTemplateID);

                    //----------Entry Addition Start---------
                    DAL.Entities.FR_FileInfo_DataTemplates schemaFileInfo = AddDataTemplateFileInfo(finxContext, fileName, libraryId,
                        schemaFileBlob, version > 1, solution.ScriptId, refDataTemplateID, version, schemaFileInfoOld);
                    iFileInfoDataRepository.Add(schemaFileInfo);
                    // One save commits the blob and the info row together.
                    await iFileInfoDataRepository.SaveChangesAsync().ConfigureAwait(false);   // creates records in the Database

                    serviceResponse.ResponseStatus = ResponseStatus.Success;
                    serviceResponse.Result = true;


                    // Fire & forget
                    var Dict = GenerateTemplateDictionary("RfqSchemaRunSuccessful", referenceDataNotification, CurrentHttpContext);
                    // The task runs on the thread pool and is never awaited, so the response
                    // returns without waiting for the email, and an email failure cannot change
                    // the status already set.
                    var emailTask = new Task(() => SendNotificationEmail(Dict));
                    emailTask.Start();

                    Logger.LogDebug("Exiting");
                    return serviceResponse;
                }
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
                serviceResponse.Result = false;

                Logger.LogDebug("Exiting");
                return serviceResponse;

            }
            // Reached only when the script file was found but no schema data was supplied.
            serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
            serviceResponse.Result = false;
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
        public ServiceResponse<DownloadJsonModel> ImportFieldDetails(DownloadSchemaPost downloadSchema)
        {
            // Builds Query/Fields script properties, asks the schema service for the schema and
            // returns it with the caller's FileBlob unchanged. Only Result is set, so the schema
            // service's status and errors are not carried into this response.
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<DownloadJsonModel>();
            var uploadJsonModel = new DownloadJsonModel();
            var scriptProps = GetScriptProps(downloadSchema.ScriptType, downloadSchema.DownloadFileName, downloadSchema.Description, "Query", "Fields");
            var SchemaDetails = new ServiceResponse<string>();

            SchemaDetails = iIntegrationServerSchemaService.GetSchema(downloadSchema, scriptProps);

            uploadJsonModel.DownloadSchema = SchemaDetails.Result;
            uploadJsonModel.FileBlob = downloadSchema.FileBlob;

            response.Result = uploadJsonModel;
            Logger.LogDebug("Exiting");

            return response;
        }

        /// <summary>
        /// Produces a document with a single ScriptProps root. The creation time is local
        /// DateTime.Now, and the file name fills both ScriptName and Title.
        /// </summary>
        private XDocument GetScriptProps(string scriptType, string fileName, string description, string creationMode, string output)
        {

            Logger.LogDebug("Entering");
            var doc = new XDocument();
            var scriptProp = new XElement("ScriptProps",
                new XElement("ScriptType", scriptType),
                new XElement("ScriptName", fileName),
                new XElement("CreationMode", creationMode),
                new XElement("OutputMode", output),
                new XElement("DateTimeOfCreation", DateTime.Now),
                new XElement("ScriptCreator", this.finxContext.LoggedInUserId),
                new XElement("Title", fileName),
                new XElement("Description", description),
                new XElement("ReasonToCreate", string.Empty)
           );

            doc.Add(scriptProp);
            Logger.LogDebug("Exiting");
            return doc;
        }

        /// <summary>
        /// Returns the Version of the single latest reference data row for the script and store as
        /// a string. With no await in the body, it runs synchronously.
        /// </summary>
        public async Task<ServiceResponse<string>> GetDataVersion(Guid libraryId, Guid solutionId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<string>()
            {
                ResponseStatus = ResponseStatus.Failure,
                Result = string.Empty
            };
            // SingleOrDefault throws if more than one row for the pair is marked latest, so the
            // code relies on at most one such row existing.
            var refData = iFileInfoDataRepository.Get(x => x.ScriptId == solutionId
                                        && x.StoreId == libraryId
                                        && x.IsLatest).SingleOrDefault();
            if (refData != null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = refData.Version.ToString();
            }
            else
            {
                Logger.LogDebug("Data not found for the solution.");
                serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
                serviceResponse.AddError("DATA_NOT_FOUND", "Data does not exists for the solution");
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Result true means no stored row for the script and store has a higher version than the
        /// one given. ResponseStatus stays Warning in both outcomes, so callers must read Result or
        /// the errors.
        /// </summary>
        public async Task<ServiceResponse<bool>> CheckReferenceDataVersion(string version, Guid libraryId, Guid solutionId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<bool>()
            {
                ResponseStatus = ResponseStatus.Warning,
                Result = false
            };
            short temVersion = 0;
            // A version that does not parse leaves temVersion at 0, so any stored row with version
            // 1 or above counts as newer.
            short.TryParse(version, out temVersion);

            // IsLatest is not filtered here. For example, a stored version 3 makes the check fail
            // for an input of "2", whether or not that row is latest.
            var refData = iFileInfoDataRepository.Get(x => x.ScriptId == solutionId
                                         && x.StoreId == libraryId
                                         && x.Version > temVersion);
            // The query is re-run by Any, and a single matching row is enough to add the error.
            if (refData != null && refData.Any())
            {
                Logger.LogDebug("Data Version mismatch, higher version of data exists.");
                serviceResponse.AddError("DATA_NOT_FOUND", "Data does not exists for the solution");
            }
            else
            {
                Logger.LogDebug("Latest version of data.");
                serviceResponse.Result = true;
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Keeps one reference data row per script and store. A first save creates version 1. A
        /// later save keeps the row's Id, creator and creation date and raises the version, for
        /// example from 4 to 5, or resets it to 1 when the stored row is not latest.
        /// </summary>
        public async Task<ServiceResponse<bool>> Save(string data, Guid libraryId, Guid solutionId, int numberOfRecords, HttpContext currentHttpContext)
        {
            Logger.LogDebug("Entering");
            var referenceDataNotification = new ReferenceDataNotification();
            var serviceResponse = new ServiceResponse<bool>()
            {
                ResponseStatus = ResponseStatus.Failure,
                Result = false
            };
            var fileData = new FileData()
            {
                Data = data,
                ScriptId = solutionId,
                StoreId = libraryId
            };
            bool isNewRecord = false;
            try
            {
                // The solution must exist in the current teamspace and tenant. Otherwise the
                // result is BadRequest and no data is written.
                var solutionFile = await iFileInfoScriptRepository.Get(x => x.ScriptId == solutionId
                                                                   && x.StoreId == libraryId
                                                                   && x.TeamspaceId == finxContext.TeamspaceId
                                                                   && x.TenantId == finxContext.TenantId)
                                                                   .FirstOrDefaultAsync();
                if (solutionFile != null)
                {
                    // This lookup matches on script and store only, without the teamspace or
                    // tenant filters used for the solution file.
                    var refData = iFileInfoDataRepository.Get(x => x.ScriptId == solutionId
                                                   && x.StoreId == libraryId);
                    if (refData == null || !refData.Any())
                    {
                        // New rows get a fresh Guid, and isNewRecord later chooses Add instead of
                        // Update.
                        fileData.Id = Guid.NewGuid();
                        fileData.CreatedBy = finxContext.LoggedInUserId;
                        // Local DateTime.Now is used here, whereas AddDataTemplateFileInfo stamps
                        // its rows with UtcNow.
                        fileData.CreatedDate = DateTime.Now;
                        fileData.Version = 1;
                        fileData.IsLatest = true;
                        isNewRecord = true;
                    }
                    else
                    {
                        // Each Single re-queries and throws when more than one row matches the
                        // pair. The catch below turns that into InternalServerError.
                        fileData.Id = refData.Select(y => y.Id).Single();
                        fileData.CreatedBy = refData.Select(y => y.CreatedBy).Single();
                        fileData.CreatedDate = refData.Select(y => y.CreatedDate).Single();
                        var version = refData.Select(y => y.Version).Single();
                        // A stored row that is not latest restarts the version at 1 instead of
                        // continuing its count.
                        if (!refData.Select(y => y.IsLatest).Single())
                        {
                            fileData.Version = 1;
                        }
                        else
                        {
                            fileData.Version = (short?)(version + 1);
                        }
                        fileData.IsLatest = true;
                    }
                    fileData.ModifiedBy = finxContext.LoggedInUserId;
                    fileData.ModifiedDate = DateTime.Now;

                    // The mapped entity carries the existing Id on updates, so Update replaces the
                    // stored row's fields with this FileData.
                    var dataStore = FRMap.mapper.Map<FileData, DAL.Entities.FR_FileInfo_ReferenceData>(fileData);
                    if (isNewRecord)
                        iFileInfoDataRepository.Add(dataStore);
                    else
                        iFileInfoDataRepository.Update(dataStore);

                    // Nothing is persisted before this call, so an exception earlier in the try
                    // block leaves the store unchanged.
                    await iFileInfoDataRepository.SaveChangesAsync();

                    serviceResponse.ResponseStatus = ResponseStatus.Success;
                    serviceResponse.Result = true;
                    // The notification is filled only on this path, which is the only path whose
                    // status lets the finally block send an email.
                    referenceDataNotification = new ReferenceDataNotification()
                    {
                        SchemaName = solutionFile.FileName,
                        LibraryId = solutionFile.StoreId,
                        ProccessedRows = numberOfRecords
                    };
                }
                else
                {
                    serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
                    serviceResponse.Result = false;
                }
            }
            catch
            {
                serviceResponse.ResponseStatus = ResponseStatus.InternalServerError;
                serviceResponse.Result = false;
            }        
            finally
            {
                // Runs after both try and catch and sends the email only on Success. As in
                // PublishRFQTemplate, the email task is started and not awaited.
                if (serviceResponse.ResponseStatus == ResponseStatus.Success)
                {
                    var Dict = GenerateTemplateDictionary("RfqSchemaRunSuccessful", referenceDataNotification, currentHttpContext);
                    var emailTask = new Task(() => SendNotificationEmail(Dict));
                    emailTask.Start();
                }
            }            
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }       

        /// <summary>
        /// Returns the Data of the latest row for the script and store. A missing row and a row
        /// with null or empty Data both give BadRequest with a Data_Not_Found error naming the
        /// teamspace, store and script.
        /// </summary>
        public async Task<ServiceResponse<string>> GetDataByID(Guid libraryId, Guid solutionId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<string>();

            var refData = await iFileInfoDataRepository.GetSingle(x =>
                                                                   x.ScriptId == solutionId
                                                                && x.StoreId == libraryId
                                                                && x.IsLatest);
            if (refData == null || string.IsNullOrEmpty(refData.Data))
            {
                serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
                serviceResponse.AddError("Data_Not_Found", "Data with TeamSpace: " + finxContext.TeamspaceId.ToString()
                                            + ",StoreId:" + libraryId.ToString() + ",ScriptId: " + solutionId.ToString() + "doesn't exists");
                Logger.LogDebug("Exiting GetDataByID");
            }           
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                serviceResponse.Result = refData.Data;
            }
            Logger.LogDebug("ExitingGetDataByID");
            return serviceResponse;
        }


        /// <summary>
        /// The library and teamspace strings are parsed with the Guid constructor, which throws
        /// FormatException for malformed input. This overload takes its teamspace from the
        /// argument, not from the context.
        /// </summary>
        public async Task<ServiceResponse<JObject>> GetDataValuesForOdcAsync(string libraryId, string tenantId, string teamspaceId,
                                                                        string solutionName, HttpRequestMessage httpRequestMessage)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<JObject>()
            {
                ResponseStatus = ResponseStatus.Failure
            };
            var libId = new Guid(libraryId);
            serviceResponse = await GetDataValues(new Guid(teamspaceId), libId, solutionName, httpRequestMessage); 
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Uses the context's teamspace with the given store id, then returns whatever
        /// GetDataValues returns.
        /// </summary>
        public async Task<ServiceResponse<JObject>> GetDataValuesAsync(Guid StoreId, string solutionName, HttpRequestMessage httpRequestMessage)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<JObject>()
            {
                ResponseStatus = ResponseStatus.Failure
            };
            serviceResponse = await GetDataValues(finxContext.TeamspaceId, StoreId, solutionName, httpRequestMessage);
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        public async Task<ServiceResponse<JObject>> GetDataValuesAsyncByName(string libraryName, string solutionName, string teamspaceName, HttpRequestMessage httpRequestMessage)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<JObject>()
            {
                ResponseStatus = ResponseStatus.Failure
            };
            // Resolves the teamspace and store ids from names. If the lookup returns null, reading
            // TeamspaceId on the next line throws NullReferenceException.
            var resultFile = iFileInfoScriptRepository.GetSolutionMetadata(teamspaceName, libraryName, solutionName);
            serviceResponse = await GetDataValues(resultFile.TeamspaceId, resultFile.StoreId, solutionName, httpRequestMessage);
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Returns the visible schema columns of the latest script file with this name in the
        /// current teamspace, ordered by MappedTo, as field name and type pairs.
        /// </summary>
        public async Task<ServiceResponse<List<DataViewFields>>> GetDataColumns(Guid storeId, string solutionName)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<List<DataViewFields>>()
            {
                ResponseStatus = ResponseStatus.Failure
            };
            List<DataViewFields> dataFields = new List<DataViewFields>();

            var resultFile = await iFileInfoScriptRepository
                .GetSingle(x => x.TeamspaceId == finxContext.TeamspaceId
                                        && x.StoreId == storeId
                                        && x.FileName == solutionName && x.IsLatest);
            if (resultFile != null)
            {

                // The columns come from the script file's navigation collection, so no separate
                // repository query is made here.
                var dataStoreSchemaColumns = resultFile.FR_FileInfo_ReferenceSchemaInfo.OrderBy(x => x.MappedTo);
                if (dataStoreSchemaColumns.Any())
                {
                    // Hidden columns are dropped after ordering, so a solution whose columns are
                    // all hidden, or that has none, still returns Success with an empty list.
                    dataFields.AddRange(dataStoreSchemaColumns.Where(schemaColumn => schemaColumn.IsVisible).Select(schemaColumn => new DataViewFields()
                    {
                        FieldDataType = schemaColumn.FieldType,
                        FieldName = schemaColumn.FieldName
                    }));
                }
            }
            else
            {
                // A missing script file returns BadRequest early, and the solution name is
                // appended to the error text.
                serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
                serviceResponse.AddError("Solution_NOT_FOUND", "ErrorMessage.ScriptFile_NOT_FOUND " + solutionName);
                Logger.LogDebug("Script File does not exists");
                Logger.LogDebug("Exiting");
                return serviceResponse;
            }
            serviceResponse.Result = dataFields;
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
    }
}
