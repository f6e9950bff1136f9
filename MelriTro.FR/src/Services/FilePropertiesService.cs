/*
 * Looks up the current active record of a file and wraps it, together with its model and entity
 * types, in a FileProperties object. It can also save edited properties for data files and
 * validations. GetFileProperties calls GetFileObjectAndTypesFromDb, which filters on tenant,
 * teamspace, store and file id and takes only rows with IsLatest true and State Active. The script
 * repository is used for script, script folder and transaction lookups. The data-file repository
 * is used for data-file and validation lookups and writes. Update sends data-file edits to
 * UpdateDataFileProperties, which changes the tracked row in place or adds a new version, then
 * commits through one SaveChangesAsync call.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;

namespace MelriTro.FR.Services
{
    /// <summary>
    /// Service related to operations for a file
    /// </summary>
    public class FilePropertiesService : IFilePropertiesService
    {
        /// <summary>
        /// Reads and writes FR_FileInfo_DataFiles rows for the DataFile and Validations library
        /// types.
        /// </summary>
        private readonly IFileInfoDataFileRepository fileInfoDataFileRepository;
        /// <summary>
        /// Reads script rows for Scripts, ScriptFolders and Transaction, and also supplies property
        /// promotion metadata for data files.
        /// </summary>
        private readonly IFileInfoScriptRepository fileInfoScriptRepository;
        /// <summary>
        /// <paramref name="Logger"/>
        /// </summary>
        private readonly ILogger<FilePropertiesService> Logger;
       
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Logger"></param>
        /// <param name="fileInfoDataFileRepository"></param>
        /// <param name="fileInfoScriptRepository"></param>
        public FilePropertiesService(ILogger<FilePropertiesService> Logger, IFileInfoDataFileRepository fileInfoDataFileRepository, IFileInfoScriptRepository fileInfoScriptRepository)
        {
            // Stores the injected dependencies as given, without null checks.
            this.Logger = Logger;
            this.fileInfoScriptRepository = fileInfoScriptRepository;
            this.fileInfoDataFileRepository = fileInfoDataFileRepository;
        }

        /// <summary>
        /// Gets File Properties
        /// </summary>
        /// <param name="finxContext"></param>
        /// <param name="StoreId"></param>
        /// <param name="libraryType"></param>
        /// <param name="FileId"></param>
        /// <returns></returns>
        public async Task<FileProperties> GetFileProperties(FinxContext finxContext, Guid StoreId, LibraryType libraryType, Guid FileId)
        {
            // FileDetails is null when no row matches or when libraryType falls to the default
            // case.
            var (FileDetails, ModelType, EntityType) = await GetFileObjectAndTypesFromDb(finxContext, StoreId, libraryType, FileId);

            if (FileDetails != null)
            {
                // Stays null for library types other than DataFile and Validations, and is passed
                // to FileProperties as null.
                string PropPromotionFileds = null;
                // Matches the script row's ScriptId against StoreId, not FileId, and takes
                // PropertyPromotionMetadata from the first latest active match, or null if none
                // exists.
                if (libraryType == LibraryType.DataFile || libraryType == LibraryType.Validations)
                    PropPromotionFileds = await fileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId &&
                    x.TeamspaceId == finxContext.TeamspaceId &&
                    x.ScriptId == StoreId &&
                    x.IsLatest == true &&
                    x.State == (int)DAL.Entities.Constants.State.Active)
                        .Select(x => x.PropertyPromotionMetadata)
                        .FirstOrDefaultAsync();
                return new FileProperties(finxContext, StoreId, libraryType, FileId, FileDetails, PropPromotionFileds, ModelType, EntityType);
            }

            // Reached both when no matching row exists and for an unhandled library type such as
            // ValidationFolders, because both give a null FileDetails.
            throw new Exception("Specified_File_Not_Found");

        }

        /// <summary>
        /// Performs action for <paramref name="StoreId"/> , <paramref name="libraryType"/>, <paramref name="FileId"/>  based on<paramref name="libraryType"/>
        /// </summary>
        /// <param name="finxContext"></param>
        /// <param name="StoreId"></param>
        /// <param name="libraryType"></param>
        /// <param name="FileId"></param>
        /// <returns>tuple with multiple vales</returns>
        private async Task<(object, Type, Type)> GetFileObjectAndTypesFromDb(FinxContext finxContext, Guid StoreId, LibraryType libraryType, Guid FileId)
        {
            // Each case returns the loaded entity, the model type and the EF entity type, which
            // FileProperties uses to map between them.
            switch (libraryType)
            {
                #region          ScriptFile
                case LibraryType.Scripts:
                    // SingleOrDefaultAsync throws if more than one latest active row matches, so
                    // at most one such row may exist per file.
                    var FileDetails = await fileInfoScriptRepository
                    .Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == StoreId && x.ScriptId == FileId  && x.IsLatest == true && x.State == (int)(DAL.Entities.Constants.State.Active))
                    .SingleOrDefaultAsync();
                    return (FileDetails, typeof(ScriptFile), typeof(FR_FileInfo_ScriptFiles));
                #endregion
                #region          ScriptFolders
                // Uses the same query and the same type pair as Scripts.
                case LibraryType.ScriptFolders:
                    var FolderDetails = await fileInfoScriptRepository
                        .Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == StoreId && x.ScriptId == FileId && x.IsLatest == true && x.State == (int)(DAL.Entities.Constants.State.Active))
                        .SingleOrDefaultAsync();
                    return (FolderDetails, typeof(ScriptFile), typeof(FR_FileInfo_ScriptFiles));
                #endregion 

                #region          Scripts
                // Also reads from the script repository with the ScriptFile and
                // FR_FileInfo_ScriptFiles types.
                case LibraryType.Transaction:
                    var TransactionDetails = await fileInfoScriptRepository
                     .Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == StoreId && x.ScriptId == FileId  && x.IsLatest == true && x.State == (int)(DAL.Entities.Constants.State.Active)).SingleOrDefaultAsync();
                    return (TransactionDetails, typeof(ScriptFile), typeof(FR_FileInfo_ScriptFiles));
                #endregion
                #region          Validations
                case LibraryType.Validations:
                    // Returns DataFileListItem and FR_FileInfo_DataFiles, the same types as
                    // DataFile, so UpdateDataFileProperties can cast DbObject for both.
                    var ValidationDetails = await fileInfoDataFileRepository
                    .Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId &&  x.StoreId == StoreId && x.DataFileID == FileId && x.IsLatest == true  && x.State == (int)(DAL.Entities.Constants.State.Active)).SingleOrDefaultAsync();
                    return (ValidationDetails, typeof(DataFileListItem), typeof(FR_FileInfo_DataFiles));
                #endregion
                #region          DataFile
                case LibraryType.DataFile:
                    // Unlike the Validations case, FirstOrDefaultAsync does not throw when several
                    // rows match; with no ordering, it returns whichever match comes first.
                    var Response = await fileInfoDataFileRepository
                    .Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == StoreId&& x.DataFileID == FileId && x.IsLatest == true && x.State == (int)(DAL.Entities.Constants.State.Active))
                    .FirstOrDefaultAsync();
                    return (Response, typeof(DataFileListItem), typeof(FR_FileInfo_DataFiles));
                #endregion
                // The null tuple makes GetFileProperties throw Specified_File_Not_Found.
                default:
                    return (null, null, null);
            }
        }

        /// <summary>
        /// Validates and calls upadted properties based on the library type
        /// </summary>
        /// <param name="fileProperties"></param>
        /// <param name="finxContext"></param>
        /// <returns></returns>
        public async Task<bool> Update(FileProperties fileProperties, FinxContext finxContext)
        {
            // Only DataFile and Validations write anything, and always with IsSystemUpdate false,
            // so they always create a new version; the ServiceResponse returned is discarded.
            switch (fileProperties.LibraryType)
            {
                #region          DataFile

                case LibraryType.DataFile:
                case LibraryType.Validations:
                    await UpdateDataFileProperties(fileProperties, false, finxContext);
                    break;
                #endregion
                #region          ScriptFile
                case LibraryType.Scripts:
                   //no support
                    break;
                #endregion
                #region          Scripts
                case LibraryType.Transaction:
                    //not support
                    break;
                #endregion
                #region         Validation Folders
                case LibraryType.ValidationFolders:
                    //not support
                    break;
                    #endregion
            }
            // Returns true for every library type, including those that do nothing.
            return true;
        }

        /// <summary>
        /// Updates File Properties
        /// </summary>
        /// <param name="fileProperties"></param>
        /// <param name="IsSystemUpdate"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<object>> UpdateDataFileProperties(FileProperties fileProperties, bool IsSystemUpdate, FinxContext finxContext, byte[] fileBlob = null)
        {
            Logger.LogDebug("Entering UpdateDataFileProperties");
            ServiceResponse<object> response = new ServiceResponse<object>();
            Guid StoreId = (Guid)fileProperties["StoreId"].Value;

            // A system update edits the tracked row in place; otherwise the existing row is kept
            // as history and a new latest row is added.
            if (IsSystemUpdate)
            {
                response.ResponseStatus = ResponseStatus.Success;
                // Applies the changed values straight onto the loaded entity and returns the
                // result of Update as the response result.
                response.Result = fileProperties.Update(fileProperties.DbObject);
                // Throws InvalidCastException if DbObject is not FR_FileInfo_DataFiles, which
                // holds for the DataFile and Validations lookups.
                var DbObj = (FR_FileInfo_DataFiles)fileProperties.DbObject;
                DbObj.ModifiedDate = DateTime.UtcNow;
                DbObj.ModifiedBy = finxContext.LoggedInUserId;
            }
            else
            {
                FR_FileInfo_DataFiles ExistingDbObject = (FR_FileInfo_DataFiles)fileProperties.DbObject;
                FR_FileInfo_DataFiles Datafile = new FR_FileInfo_DataFiles();               

                 // Copies every property with a non-virtual getter; virtual ones are skipped, and
                 // FR_FileInfo_SupportingDocuments is assigned separately below.
                 foreach (PropertyInfo prop in typeof(FR_FileInfo_DataFiles).GetProperties())
                {
                    if (!prop.GetGetMethod().IsVirtual)
                    {                       
                        prop.SetValue(Datafile,prop.GetValue(ExistingDbObject));
                    }
                }
                // The new content is written to the blob object of the existing row, not of the
                // new copy.
                if(fileBlob != null) ExistingDbObject.FR_FileBlob_DataFiles.FileContent = fileBlob;
                // Clearing IsLatest means later IsLatest lookups find only the new row.
                ExistingDbObject.IsLatest = false;           
                // A version of 3 becomes 4; Convert.ToInt16 throws OverflowException once the
                // result exceeds 32767.
                Datafile.Version = Convert.ToInt16(ExistingDbObject.Version + 1) ;
                // Runs after the copy so edited values replace the copied ones; its return value
                // is not used here.
                fileProperties.Update(Datafile);
                // The audit stamps are set after Update, so they replace any copied or edited
                // values.
                Datafile.ModifiedDate = DateTime.UtcNow;
                Datafile.ModifiedBy = finxContext.LoggedInUserId;
                // The new row points to the same supporting documents collection as the old row.
                Datafile.FR_FileInfo_SupportingDocuments = ExistingDbObject.FR_FileInfo_SupportingDocuments;
                // The new row is added and the old row is marked updated; nothing is written until
                // SaveChangesAsync.
                fileInfoDataFileRepository.Add(Datafile);
                fileInfoDataFileRepository.Update(ExistingDbObject);
                response.Result = Datafile;               
            }     
            
            // One save commits the changes from whichever branch ran.
            await fileInfoDataFileRepository.SaveChangesAsync();
          
            // In the versioning branch ResponseStatus is never set, so it keeps whatever default
            // ServiceResponse gives it.
            return response;
        }
    }
}
