/*
 * Stores and retrieves data dictionary files for a tenant's teamspace. It can look up one
 * dictionary by file name with a view-permission check, list the latest versions the user may view
 * under caller-supplied OData options, and accept a new dictionary or a new version of one from a
 * JSON payload. On submit, SubmitSync decodes the base64 file blobs into a map keyed by FileId.
 * DataDictionaryProcessor then checks the library and the version rules, and the two Add helpers
 * build an info entity that carries its blob entity. SubmitSync adds that entity to the repository
 * and saves it. Submission failures are logged and rethrown rather than returned.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Constant;
using Microsoft.Extensions.Logging;
using Microsoft.AspNet.OData.Query;
using Newtonsoft.Json.Linq;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.FR.Services
{
    /// <summary>
    /// Implementation of API for Data Dictionary. 
    /// </summary>
    public class DataDictionaryService : IDataDictionaryService
    {
        #region Ctor

        private readonly ILogger<DataDictionaryService> Logger;
        private readonly IFileInfoDataDictionaryRepository iFileInfoDataDictionaryRepository = null;
        private readonly ILibraryService libraryServiceNew = null;

        public DataDictionaryService(IFileInfoDataDictionaryRepository iFileInfoDataDictionaryRepository, ILogger<DataDictionaryService> Logger, ILibraryService libraryServiceNew)
        {
            this.iFileInfoDataDictionaryRepository = iFileInfoDataDictionaryRepository;
            this.Logger = Logger;
            this.libraryServiceNew = libraryServiceNew;
        }
        #endregion

        /// <summary>
        /// The tenant, teamspace and user ids in the context must have values, because reading
        /// .Value on an empty Nullable throws InvalidOperationException. A missing dictionary gives
        /// NOTFOUND whatever the authorization flag says. Access is granted only when the
        /// repository sets the flag to exactly 1.
        /// </summary>
        public ServiceResponse<object> GetDataDictionaryByName(FinxContext finxContext, string Filename)
        {
            Logger.LogDebug("Entering GetDataDictionaryByName");
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>();
            // Starts at 0, so access is refused unless the repository call sets it through the ref
            // parameter.
            int isAuthorized = 0;
            DataDictionaryProjectionEnt Datadictionary = iFileInfoDataDictionaryRepository.GetDataDictionaryByName(finxContext.TenantId.Value, finxContext.TeamspaceId.Value, finxContext.LoggedInUserId.Value, Filename, (int)Auth.EnumAuthorization.View, ref isAuthorized);

            if (Datadictionary.DataDictionary != null)
            {
                if (isAuthorized == 1)
                {
                    serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
                    serviceResponse.Result = Datadictionary.DataDictionary;
                    Logger.LogDebug("Exiting GetDataDictionaryByName");
                    return serviceResponse;
                }
                else
                {
                    serviceResponse.ResponseStatus = ResponseStatus.UNAUTHORIZED;
                    serviceResponse.Result = null;
                    Logger.LogDebug("Unauthorized GetDataDictionaryByName");
                    return serviceResponse;
                }
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.NOTFOUND;
                serviceResponse.AddError("DataDictionary_NOT_FOUND", "with TeamSpace: " + finxContext.TeamspaceId.ToString() + " and Filename :" + Filename + "doesn't exists");
                Logger.LogDebug("Exiting GetDataDictionaryByName");
                return serviceResponse;
            }
        }

        /// <summary>
        /// odataQueryOptions must be an ODataQueryOptions, or the cast throws InvalidCastException.
        /// ApplyTo works on the IQueryable, so the query stays unexecuted until ToListAsync runs it
        /// with the OData filter and paging included.
        /// </summary>
        public async Task<ServiceResponse<List<object>>> GetDataDictionaryFiles(FinxContext finxContext, object odataQueryOptions)
        {
            Logger.LogDebug("Entering GetInputFilesAsync");

            ServiceResponse<List<object>> serviceResponse = new ServiceResponse<List<object>>();
            ODataQueryOptions oDataOptions = (ODataQueryOptions)odataQueryOptions;

            List<object> items = await
                oDataOptions.ApplyTo(
                iFileInfoDataDictionaryRepository
                .GetByAccess(
                    x => x.TenantId == finxContext.TenantId &&
                    x.TeamspaceId == finxContext.TeamspaceId &&
                    x.IsLatest == true, finxContext.LoggedInUserId.Value, (int)Auth.EnumAuthorization.View)
                .Select(y => new DataDictionaryListItem
                {
                    TeamspaceId = y.TeamspaceId,
                    FileId = (Guid)y.DataDictionaryFileID,
                    TenantId = y.TenantId,
                    Version = y.Version,
                    CreatedBy = ((Guid)y.CreatedBy),
                    CreatedDate = y.CreatedDate,
                    ModifiedBy = y.ModifiedBy,
                    ModifiedDate = y.ModifiedDate,
                    IsLatest = y.IsLatest,
                    Locked = y.Locked,
                    Title = y.FileName,
                    StoreRefId = y.StoreId,
                    CreatedByDisplayName = y.CreatedByUser.DisplayName,
                    ModifiedByDisplayName = y.ModifiedByUser.DisplayName,
                    DictionaryType = ((DataDictionaryType)y.DictionaryType),
                    SAPClient = y.SAPClient,
                    SAPSystemID = y.SAPSystemID
                }
                ))
                .ToListAsync();

            Logger.LogDebug($"DataDictionary Exists with TeamSpace: {finxContext.TeamspaceId.ToString()}exists");

            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
            serviceResponse.Result = items;


            return serviceResponse;
        }

        /// <summary>
        /// Reads an optional FileContents array of {FileId, FileBlob} objects and an optional
        /// DataDictionary array. If there is no DataDictionary key, nothing is saved and the method
        /// still returns CREATED with true.
        /// </summary>
        public async Task<ServiceResponse<bool>> SubmitSync(FinxContext finxContext, JObject JsonObj)
        {
            Logger.LogDebug("Entering SubmitSync");

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            try
            {
                // Keys ignore case, so a FileId whose GUID text differs only in letter case still
                // matches at lookup. It also means two entries whose ids differ only in case make
                // Add throw ArgumentException.
                Dictionary<string, byte[]> FileDictionary = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

                if (JsonObj.ContainsKey("FileContents"))
                {
                    var FileContents = JsonObj["FileContents"];

                    foreach (var item in FileContents)
                    {
                        // Entries that lack either field are skipped silently. A FileBlob that is
                        // not valid base64 throws FormatException, which the general catch
                        // handles.
                        if (item["FileId"] != null && item["FileBlob"] != null)
                        {
                            FileDictionary.Add(item["FileId"].ToString(), Convert.FromBase64String(item["FileBlob"].ToString()));
                        }
                    }
                }
                if (JsonObj.ContainsKey("DataDictionary"))
                {
                    List<FR_FileInfo_DataDictionary> fR_FileInfo_DataDictionary = await DataDictionaryProcessor(finxContext, FileDictionary, JsonObj);

                    // Only the first entity is added; the processor builds at most one. The blob
                    // entity goes in through the info entity's navigation property and is not
                    // added on its own.
                    iFileInfoDataDictionaryRepository.Add(fR_FileInfo_DataDictionary.FirstOrDefault());
                    // This is the only save in the submit path. The IsLatest=false set on the
                    // prior version inside DataDictionaryProcessor has no separate save.
                    await iFileInfoDataDictionaryRepository.SaveChangesAsync();
                }

            }
            catch (FinxException ex)
            {
                // Both catch blocks fill in the response and then rethrow, so the caller never
                // receives this response object; failures reach it only as exceptions.
                serviceResponse.ResponseStatus = ResponseStatus.INVALID;
                serviceResponse.Result = false;
                serviceResponse.Errors = ex.Errors;
                Logger.LogError(ex, "Submit Sync threw Finx Exception");
                foreach (var error in ex.Errors)
                {
                    Logger.LogError(error.ErrorCode + " " + error.Message);
                }
                Logger.LogDebug("Exiting");
                throw;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseStatus = ResponseStatus.INVALID;
                serviceResponse.Result = false;
                serviceResponse.Errors.Add(new ErrorModel { Message = ex.Message });
                Logger.LogError(ex, "Exception occured in Sync submit");
                Logger.LogDebug("Exiting");
                throw;
            }

            // Reached only when no exception was thrown above.
            serviceResponse.ResponseStatus = ResponseStatus.CREATED;
            serviceResponse.Result = true;
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Uses only the first element of the DataDictionary array. Title, SAPClient, SAPSystemID,
        /// Version and FileId are read here, and DictionaryType and ConnectionName are read later.
        /// A missing field leaves a null token, and reading .Value on it throws
        /// NullReferenceException.
        /// </summary>
        private async Task<List<FR_FileInfo_DataDictionary>> DataDictionaryProcessor(
        FinxContext finxContext,
        Dictionary<string, byte[]> FileDictionary,
        JObject JsonObj
        )
        {
            Logger.LogDebug("Entering DataDictionaryProcessor");
            JToken DataDictionary = JsonObj["DataDictionary"].FirstOrDefault();
            List<FR_FileInfo_DataDictionary> DataDictionaryList = new List<FR_FileInfo_DataDictionary>();

            try
            {
                string Title = ((JValue)DataDictionary["Title"]).Value.ToString();
                string SAPClient = ((JValue)DataDictionary["SAPClient"]).Value.ToString();
                string SAPSystemID = ((JValue)DataDictionary["SAPSystemID"]).Value.ToString();
                // Same source as Title; the revision lookup below matches on this name.
                string FileName = ((JValue)DataDictionary["Title"]).Value.ToString();
                // Convert.ToInt16 throws OverflowException above 32767 and FormatException for
                // non-numeric text.
                short version = Convert.ToInt16(((JValue)DataDictionary["Version"]).Value.ToString());
                Guid DataDictionaryId = new Guid(((JValue)DataDictionary["FileId"]).ToString());
                LibraryType libraryType = LibraryType.DataDictionary;
                object odataQueryOptions = null;
                // Library errors become a FinxException carrying those errors, and a null result
                // gives Lib_NOT_Exist_OR_TYPE_MISMATCH.
                ServiceResponse<List<object>> LibResponse = libraryServiceNew.GetLibraryByType(finxContext, libraryType);

                if (LibResponse.Errors.Count == 0)
                {
                    List<object> Lib = LibResponse.Result;
                    if (Lib != null)
                    {
                        // Version 1 means a new file. Any other value, including 0 or a negative
                        // number, is treated as a revision of the existing latest row.
                        if (version == 1)
                        {
                            // Counts every row in the teamspace across all versions, not just the
                            // latest. An old version with the same name or FileId therefore also
                            // blocks a version 1 submission.
                            int recordCount = iFileInfoDataDictionaryRepository.Get(
                                   x => x.TeamspaceId == finxContext.TeamspaceId &&
                                   (x.FileName == Title || x.DataDictionaryFileID == DataDictionaryId)).Count();

                            if (recordCount != 0)
                            {
                                throw new FinxException("ID_Duplicate_File_Submission", "FileName or FileId already exists");
                            }
                        }
                        else
                        {
                            // Finds the current latest row by file name only; the submitted FileId
                            // appears only in the error message and on the new row.
                            // SingleOrDefaultAsync throws if more than one latest row shares the
                            // name.
                            FR_FileInfo_DataDictionary Data_Dictionary = await iFileInfoDataDictionaryRepository.Get(x => x.TeamspaceId == finxContext.TeamspaceId
                            && x.FileName == FileName && x.IsLatest == true).SingleOrDefaultAsync();
                            if (Data_Dictionary == null)
                            {
                                throw new FinxException("FileId_DoesNotExists", "Data Dictionary File with FileId " + DataDictionaryId.ToString() + "and Name:" + Title + " does not exist.");
                            }
                            // Cleared before the version checks. If a check throws, SubmitSync
                            // never reaches its save, so the change is not written there.
                            Data_Dictionary.IsLatest = false;
                            //check version duplication:
                            if (Data_Dictionary.Version == version)
                            {
                                throw new FinxException("Version_AlreadyExists", "Data Dictionary File with version " + version.ToString() + "and Name:" + Title + " already exists.");
                            }
                            else if (Data_Dictionary.Version > version)
                            {
                                throw new FinxException("GreaterVersion_AlreadyExists", "Version greater than provided File with version " + version.ToString() + "and Name:" + Title + " already exists.");
                            }
                            else if ((Data_Dictionary.Version + 1) != version)
                            {
                                throw new FinxException("Version_Mismatch", "Version mismtach occurred while revising with version " + version.ToString() + "and Name:" + Title);
                            }
                        }

                        Guid CreatedBy = finxContext.LoggedInUserId.Value;
                        // The store id comes from the first library returned for the
                        // DataDictionary library type.
                        Guid StoreId = ((Library)LibResponse.Result.FirstOrDefault()).id;
                        // Looks up the blob by the submitted FileId text; if FileContents had no
                        // matching entry, the indexer throws KeyNotFoundException.
                        FR_FileBlob_DataDictionary fR_FileBlob_DataDictionary = AddDataDictionaryBlob(FileDictionary[((JValue)DataDictionary["FileId"]).Value.ToString()]);
                        // ModifiedBy and ModifiedDate are set to the current user and the current
                        // time even for a version 1 submission.
                        FR_FileInfo_DataDictionary fR_FileInfo_DataDictionary = AddDataDictionaryInfo(finxContext.TenantId.Value, CreatedBy, DataDictionary, finxContext.TeamspaceId.Value, version, finxContext.LoggedInUserId.Value, DateTime.UtcNow, fR_FileBlob_DataDictionary, DataDictionaryId, StoreId);
                        DataDictionaryList.Add(fR_FileInfo_DataDictionary);
                    }
                    else
                    {
                        throw new FinxException("Lib_NOT_Exist_OR_TYPE_MISMATCH", "Either Library does not exist orLibrary type does not match the File type, Kindly check and try again.");
                    }
                }
                else
                {
                    throw new FinxException(LibResponse.Errors);
                }
            }
            catch (Exception)
            {

                throw;
            }
            Logger.LogDebug("Exiting DataDictionaryProcessor");
            return DataDictionaryList;
        }

        /// <summary>
        /// Each call gets a fresh random FileID. This is separate from DataDictionaryFileID, which
        /// stays the same across versions of one dictionary. The byte array is assigned as is, not
        /// copied.
        /// </summary>
        private FR_FileBlob_DataDictionary AddDataDictionaryBlob(byte[] File)
        {
            Logger.LogDebug("Entering AddDataDictionary Blob");
            FR_FileBlob_DataDictionary blob = new FR_FileBlob_DataDictionary { FileID = Guid.NewGuid() };
            blob.FileContent = File;
            Logger.LogDebug("Exiting AddDataDictionary Blob");
            return blob;
        }

        /// <summary>
        /// RefId2 receives the teamspace id. The new row starts as latest and unlocked, and FileID
        /// links it to the blob built by AddDataDictionaryBlob. CreatedDate takes its own UtcNow,
        /// so it can differ slightly from the ModifiedDate passed in.
        /// </summary>
        private FR_FileInfo_DataDictionary AddDataDictionaryInfo(
        Guid TenantId,
        Guid CreatedBy,
        JToken ScriptFile,
        Guid RefId2,
        Int16 Version,
        Guid? ModifiedBy,
        DateTime? ModifiedDate,
        FR_FileBlob_DataDictionary fR_FileBlob_DataDictionary,
        Guid DataDictionaryId,
        Guid StoreId
        )
        {
            Logger.LogDebug("Entering AddDataDictionaryInfo");
            FR_FileInfo_DataDictionary fileInfo = new FR_FileInfo_DataDictionary()
            {
                TenantId = TenantId,
                CreatedBy = CreatedBy,
                CreatedDate = DateTime.UtcNow,
                IsLatest = true,
                Locked = false,
                Version = Version,
                FileName = ((JValue)ScriptFile["Title"]).Value.ToString(),
                TeamspaceId = RefId2,
                DataDictionaryFileID = DataDictionaryId,
                StoreId = StoreId,
                ModifiedBy = ModifiedBy,
                ModifiedDate = ModifiedDate,
                DictionaryType = Convert.ToByte(((JValue)ScriptFile["DictionaryType"]).Value),
                SAPClient = (((JValue)ScriptFile["SAPClient"]).Value).ToString(),
                SAPSystemID = (((JValue)ScriptFile["SAPSystemID"]).Value).ToString(),
                FileID = fR_FileBlob_DataDictionary.FileID,
                ConnectionName = (((JValue)ScriptFile["ConnectionName"]).Value).ToString(),
                FR_FileBlob_DataDictionary = fR_FileBlob_DataDictionary
            };
            Logger.LogDebug("Exiting AddDataDictionaryInfo");
            return fileInfo;
        }




    }
}
