/*
 * Repository contract for favorites that also queries the UsersFavorites type, read from a view,
 * with the caller's filter.
 */
using MelriTro.DAL.Entities;
using MelriTro.DAL.Projections;
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL;

namespace MelriTro.DAL {
    public interface IFavoritesRepository : IRepository<MelriTro.DAL.Entities.Favorites>
    {
        IQueryable<MelriTro.DAL.Entities.UsersFavorites> GetUsersFavoritesFromView(Expression<Func<MelriTro.DAL.Entities.UsersFavorites, bool>> condition);
    }
}
