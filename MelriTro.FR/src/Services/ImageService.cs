/*
 * Reads, sets and clears one stored image per store type, with lookups scoped by the current
 * tenant or, for the profile type, by the logged-in user. Each public method builds the same
 * lookup expression from the shared context, fetches the first matching row through the repository
 * and wraps the outcome in a service response. Update and delete change only the image value, save
 * through the repository and then, when auditing is on, record JSON snapshots taken before and
 * after the change.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using System;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.FR.Services
{
    public class ImageService : IImageService
    {
        #region Declaration Section

        private readonly ILogger<ImageService> Logger;
        readonly IImageRepository iimageRepository = null;
        readonly FinxContext finxContext = null;
        readonly IAuditLog AuditLogger = null;
        #endregion
        /// <summary>
        /// The context supplies the tenant and user ids that every lookup filters on, so it must be
        /// populated for the current request before any method runs.
        /// </summary>
        public ImageService(IImageRepository iimageRepository, FinxContext finxContext, ILogger<ImageService> Logger, IAuditLog AuditLogger)
        {
            this.iimageRepository = iimageRepository;
            this.finxContext = finxContext;
            this.Logger = Logger;
            this.AuditLogger = AuditLogger;

        }

        /// <summary>
        /// Returns the mapped image for the store type; a missing row is an error for every type
        /// except profile.
        /// </summary>
        public async Task<ServiceResponse<ImageTemplate>> GetByStoreType(int storeType)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<ImageTemplate> serviceResponse = new ServiceResponse<ImageTemplate>();
            var type = (StoreType)storeType;
            // Shared images are matched by tenant, but the profile type replaces this filter with
            // one on the logged-in user, so each user has their own profile image.
            Expression<Func<FR_Image, bool>> condition = (x => x.TenantId == finxContext.TenantId && x.StoreType == storeType);
            if (type.Equals(StoreType.Profile))
                condition = (x => x.UserId == finxContext.LoggedInUserId && x.StoreType == storeType);            
            //Fetch Image
            FR_Image ImageDal = await iimageRepository.Get(condition).FirstOrDefaultAsync();

            if (ImageDal == null)
            {
                // A missing profile image is not an error: the status is success and execution
                // falls through to the mapping below with a null row.
                if (type.Equals(StoreType.Profile))
                {
                    serviceResponse.Result = null;
                    serviceResponse.ResponseStatus = ResponseStatus.Success;
                    Logger.LogDebug("Image for customer does not exist in database");
                }
                else
                {
                    Logger.LogError("Image with store Type " + storeType + " doesn't exists");
                    serviceResponse.AddError("Image_NotFound", $"Image with storeType {storeType} Not Found");
                    serviceResponse.ResponseStatus = ResponseStatus.FieldErrors;
                    return serviceResponse;
                }
            }
            serviceResponse.Result = FRMap.mapper.Map<FR_Image, ImageTemplate>(ImageDal);
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }


        /// <summary>
        /// Sets the image value for a store type, creating the row when a profile image does not
        /// yet exist, and returns the mapped result.
        /// </summary>
        public async Task<ServiceResponse<ImageTemplate>> UpdateImage(UpdateImageTemplate imageToUpdate)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<ImageTemplate> serviceResponse = new ServiceResponse<ImageTemplate>();
            // StoreType must have a value here, since reading Value on an empty nullable throws
            // before any lookup runs.
            var type = (StoreType)imageToUpdate.StoreType.Value;
            Expression<Func<FR_Image, bool>> condition = (x => x.TenantId == finxContext.TenantId && x.StoreType == imageToUpdate.StoreType);
            if (type.Equals(StoreType.Profile))
                condition = (x => x.UserId == finxContext.LoggedInUserId && x.StoreType == imageToUpdate.StoreType);        
            //Fetch image
            FR_Image ImageDal = await iimageRepository.Get(condition).FirstOrDefaultAsync();            
            string oldValues = string.Empty;

            // The old snapshot is taken before the row may be created or changed; when no row
            // exists it stays an empty string.
            if (AuditLogger.IsAuditEnabled())
            {
                oldValues = GetImagesAudit(ImageDal);
            }

            if (ImageDal == null)
            {
                if (type.Equals(StoreType.Profile))
                {
                    // The new profile row has a fresh id, no tenant and the logged-in user as
                    // owner, so the user-scoped filter above finds it on later calls.
                    ImageDal = new FR_Image
                    {
                        StoreType = imageToUpdate.StoreType,
                        ImageID = Guid.NewGuid(),
                        TenantId = null,
                        UserId = finxContext.LoggedInUserId

                    };
                    // The entity returned by Add is used from here on, and the save below persists
                    // both the insert and the new value.
                    ImageDal = iimageRepository.Add(ImageDal);
                    if (Logger.IsEnabled(LogLevel.Debug))
                    {
                        Logger.LogDebug("StoreType: " + ImageDal.StoreType);
                        Logger.LogDebug("ImageID: " + ImageDal.ImageID);
                    }
                }
                else
                {
                    Logger.LogError("Image with id " + imageToUpdate.StoreType + " doesn't exists");
                    serviceResponse.AddError("Image_NotFound", $"Image with storeType {imageToUpdate.StoreType} Not Found");
                    serviceResponse.ResponseStatus = ResponseStatus.FieldErrors;
                    return serviceResponse;
                }
            }

            // The value is assigned after the row is fetched or added, then saved before auditing.
            ImageDal.ImageValue = imageToUpdate.ImageValue;
            await iimageRepository.SaveChangesAsync();


            // The new snapshot is read after the save, so the audit entry holds the before and
            // after states under the row's image id.
            if (AuditLogger.IsAuditEnabled())
            {
                string newValues = GetImagesAudit(ImageDal);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.ImageConfiguration, ImageDal.ImageID, oldValues, newValues, "Image updated", EnumActivity.Update);
            }

            serviceResponse.Result = FRMap.mapper.Map<FR_Image, ImageTemplate>(ImageDal);
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }       
        /// <summary>
        /// Deleting clears the image value but keeps the row, so a later update finds the existing
        /// row instead of creating another.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeleteByStoreType(int storeType)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            var type = (StoreType)storeType;
            Expression<Func<FR_Image, bool>> condition = (x => x.TenantId == finxContext.TenantId && x.StoreType == storeType);
            if (type.Equals(StoreType.Profile))
                condition = (x => x.UserId == finxContext.LoggedInUserId && x.StoreType == storeType);           
            //Fetch Image
            FR_Image ImageDal = await iimageRepository.Get(condition).FirstOrDefaultAsync();

            string oldValues = string.Empty;

            if (AuditLogger.IsAuditEnabled())
            {
                oldValues = GetImagesAudit(ImageDal);
            }
            // Unlike the read method, a missing profile image is also reported as not found here.
            if (ImageDal == null)
            {
                Logger.LogError("Image with store Type " + storeType + " doesn't exists");
                serviceResponse.AddError("Image_NotFound", $"Image with storeType {storeType} Not Found");
                serviceResponse.ResponseStatus = ResponseStatus.FieldErrors;
                return serviceResponse;
            }

            ImageDal.ImageValue = null;
            await iimageRepository.SaveChangesAsync();
            if (AuditLogger.IsAuditEnabled())
            {
                string newValues = GetImagesAudit(ImageDal);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.ImageConfiguration, ImageDal.ImageID, oldValues, newValues, "Image Deleted", EnumActivity.Delete);
            }
            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// Serializes only the value and store type, so an image with value "abc" and store type 3
        /// gives {"imageValue":"abc","storeType":3}; a null image gives an empty string.
        /// </summary>
        private string GetImagesAudit(FR_Image image)
        {
            if (image != null)
            {
                var data = new { imageValue = image.ImageValue, storeType = image.StoreType };
                return Newtonsoft.Json.JsonConvert.SerializeObject(data);
            }
            return string.Empty;
        }
    }
}
