/*
 * Web API controller that exposes read and delete endpoints for images kept by store type: a user
 * profile image and two tenant logos. Each action casts one StoreType enum member to short, passes
 * it to the injected IImageService, and hands the returned ServiceResponse to the base
 * controller's GetResponse to build the IHttpActionResult. No action takes an identifier, so this
 * class does not decide which user's or tenant's image is read or deleted. Access rules differ
 * from action to action through the attributes on each one.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.FR
{
    /// <summary>
    /// All routes below are relative to this prefix, for example GET
    /// api/v1/fr/Files/Images/tenant/companylogo.
    /// </summary>
    [RoutePrefix("api/v1/fr")]
    public class ImageController : FinxApiController
    {
        #region Private Variables
        private readonly IImageService ImageService = null;
        private readonly FinxContext finxContext = null;
        #endregion

        #region Constructor
        /// <summary>
        /// The same FinxContext goes to the base constructor and to the local field.
        /// </summary>
        public ImageController(IImageService ImageService, FinxContext finxContext) : base(finxContext)
        {
            this.ImageService = ImageService;
            this.finxContext = finxContext;
        }
        #endregion


        #region Images
        /// <summary>
        /// Get profile image
        /// No need to pass id of user, as it will take from token
        /// </summary>
        /// <returns>IHttpActionResult</returns>
        [HttpGet]
        [Route("Files/Images/user/profileimage")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.CanEdit)]
        public async Task<IHttpActionResult> GetProfileImage()
        {
            // Reading the profile image requires the CanEdit permission, while the logo reads
            // below only require an authenticated caller.
            ServiceResponse<ImageTemplate> serviceResponse = await ImageService.GetByStoreType((short)SharedInfra.Enums.StoreType.Profile);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Get company logo 
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("Files/Images/tenant/companylogo")]
        [ValidateAccountAndUser]
        [Authorize]
        public async Task<IHttpActionResult> GetCompanyLogo()
        {
            // Only Authorize applies here besides ValidateAccountAndUser, so any authenticated
            // caller that passes account and user validation can read the logo.
            ServiceResponse<ImageTemplate> serviceResponse = await ImageService.GetByStoreType((short)SharedInfra.Enums.StoreType.CompanyLogo);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Get header logo
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("Files/Images/tenant/headerlogo")]
        [ValidateAccountAndUser]
        [Authorize]
        public async Task<IHttpActionResult> GetHeaderLogo()
        {
            // Same flow as GetCompanyLogo, using the HeaderLogo store type.
            ServiceResponse<ImageTemplate> serviceResponse = await ImageService.GetByStoreType((short)SharedInfra.Enums.StoreType.HeaderLogo);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Delete company logo
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("Files/Images/tenant/companylogo/delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.CanDelete)]
        public async Task<IHttpActionResult> DeleteCompanyLogo()
        {
            // Deletion uses POST to a /delete route rather than the HTTP DELETE verb, and requires
            // CanDelete.
            ServiceResponse<bool> serviceResponse = await ImageService.DeleteByStoreType((short)SharedInfra.Enums.StoreType.CompanyLogo);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Delete header logo
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("Files/Images/tenant/headerlogo/delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.CanDelete)]
        public async Task<IHttpActionResult> DeleteHeaderLogo()
        {
            // Same flow as DeleteCompanyLogo, using the HeaderLogo store type.
            ServiceResponse<bool> serviceResponse = await ImageService.DeleteByStoreType((short)SharedInfra.Enums.StoreType.HeaderLogo);
            return GetResponse(serviceResponse);
        }
        #endregion
    }
}
