/*
 * Exposes a POST endpoint under api/v1/fr that passes a favourite-setting request to the injected
 * favourites service and turns the service's reply into an HTTP result with the base controller's
 * GetResponse.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using Microsoft.Extensions.Logging;

namespace MelriTro.FR.Controllers
{
    [RoutePrefix("api/v1/fr")]
    public class FavouritesController : FinxApiController
    {
        private readonly IFavoritesService FavoritesService = null;
        private readonly FinxContext finxContext = null;
        private readonly ILogger<FavouritesController> logger = null;
        /// <summary>
        /// The context is kept here and also handed to the base controller.
        /// </summary>
        public FavouritesController(IFavoritesService FavouritesService,
            ILogger<FavouritesController> logger, FinxContext finxContext) : base(finxContext)
        {
            FavoritesService = FavouritesService;
            this.finxContext = finxContext;
            this.logger = logger;
        }

        /// <summary>
        /// The attributes apply account-and-user validation and a SetFavorites authorization check
        /// to this action.
        /// </summary>
        [HttpPost]
        [Route("setFavourite/update")]
        [ValidateAccountAndUserAttribute]
        [FinxAuthorizationAttribute(EnumAuthorization.SetFavorites, -1)]
        public async Task<IHttpActionResult> SetFavoriteTemplate(SetFavorites template)
        {
            // The template goes to the service unchanged.
            var serviceResponse = await FavoritesService.SetTemplateFavorite(template);
            return GetResponse(serviceResponse);
        }
    }
}
