/*
 * Toggles and lists the current user's favorites. SetTemplateFavorite deletes the user's entry for
 * an object if one exists and otherwise creates it. GetTemplateFavorite reads favorites from a
 * view scoped to tenant, teamspace and user. Both methods take these identities from the injected
 * FinxContext, not from the caller, so the context must be populated first.
 */
using System;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using System.Threading.Tasks;
using System.Linq;
using MelriTro.QMS;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Constant;
using System.Linq.Expressions;

namespace MelriTro.FR.Services
{
    public class FavoritesService : IFavoritesService 
    {
        private readonly ILogger<FavoritesService> Logger;
        private readonly IFavoritesRepository iFavoritesRepository = null;
        private readonly FinxContext finxContext = null;
        public FavoritesService(IFavoritesRepository iFavoritesRepository, FinxContext finxContext, ILogger<FavoritesService> Logger)
        {
            this.iFavoritesRepository = iFavoritesRepository;
            this.finxContext = finxContext;
            this.Logger = Logger;
        }


        /// <summary>
        /// Works as a toggle: two calls with the same ObjectId for the same user add and then
        /// remove the entry. Both calls return Success with the request echoed back, so the
        /// response does not say which way it went.
        /// </summary>
        public async Task<ServiceResponse<SetFavorites>> SetTemplateFavorite(SetFavorites Template)
        {
            Logger.LogDebug("Entering");
            var setFavoriteResponse = new ServiceResponse<SetFavorites>();

            // A null request returns BadRequest with no result before any repository call.
            if (Template is null)
            {
                setFavoriteResponse.ResponseStatus = ResponseStatus.BadRequest;
                setFavoriteResponse.Result = null;
                return setFavoriteResponse;
            }

            // The match uses only ObjectId and the logged-in user. LoggedInUserId.Value throws
            // InvalidOperationException when the context has no user.
            Favorites favorites = await iFavoritesRepository.GetSingle(x=> x.ObjectId == Template.ObjectId
            && x.UserId == this.finxContext.LoggedInUserId.Value);

            if (null != favorites)
            {
                iFavoritesRepository.Delete(favorites);
            }
            else 
            {
                // The mapper copies fields from the request. ObjectType is then narrowed to short,
                // and UserId and TenantId are set from the context, replacing any mapped values.
                var newPinEntry = FRMap.mapper.Map<SetFavorites, Favorites>(Template);
                newPinEntry.ObjectType = (short)Template.ObjectType;
                newPinEntry.UserId = this.finxContext.LoggedInUserId.Value;
                newPinEntry.TenantId = this.finxContext.TenantId.Value;
                iFavoritesRepository.Add(newPinEntry);
            }
            // A single save commits whichever change was made, the delete or the add.
            await iFavoritesRepository.SaveChangesAsync();
            setFavoriteResponse.Result = Template;
            setFavoriteResponse.ResponseStatus = ResponseStatus.Success;

            Logger.LogDebug("Exiting");
            return setFavoriteResponse;
        }

        /// <summary>
        /// Filters on tenant, teamspace and user, so all three context values must be set. The
        /// view's SolutionId becomes ObjectId, the numeric ObjectType and LibraryType are cast to
        /// their enums, and rows are sorted by Name.
        /// </summary>
        public ServiceResponse<IQueryable<GetUserDashboardTemplates>> GetTemplateFavorite()
        {
            Logger.LogDebug("Entering");
            var getDashBoardResponse = new ServiceResponse<IQueryable<GetUserDashboardTemplates>>();

            var favorites = iFavoritesRepository.GetUsersFavoritesFromView(x => x.TenantId == finxContext.TenantId.Value 
                                                                        && x.TeamspaceId == finxContext.TeamspaceId.Value
                                                                        && x.UserId == finxContext.LoggedInUserId.Value)
                                                                        .Select(fav => new GetUserDashboardTemplates
                                                                        {
                                                                            ObjectId = fav.SolutionId,
                                                                            ObjectType = (EnumFavourites)fav.ObjectType,
                                                                            Name = fav.Name,
                                                                            Description = fav.Description,
                                                                            LibraryType = (LibraryType)fav.LibraryType
                                                                        }).OrderBy(x=>x.Name).AsQueryable();

            getDashBoardResponse.Result = favorites;
            getDashBoardResponse.ResponseStatus = ResponseStatus.Success;

            Logger.LogDebug("Exiting");
            return getDashBoardResponse;
        }
    }
}
