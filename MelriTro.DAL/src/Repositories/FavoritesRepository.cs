/*
 * Repository for Favorites entities that also exposes filtered queries over the context's
 * UserFavoritesView, returning them unexecuted so callers can compose them further before they
 * run.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL.Repositories
{
    /// <summary>
    /// Class is used to impelement favorites repository classes all methods
    /// </summary>
    public class FavoritesRepository : Repository<Favorites>, IFavoritesRepository
    {
        private readonly ILogger<FileInfoScriptRepository> Logger;
        public FavoritesRepository(FinxDbContext finxDbContext, ILogger<FileInfoScriptRepository> Logger) : base(finxDbContext)
        {
            this.Logger = Logger;
        }

        public IQueryable<UsersFavorites> GetUsersFavoritesFromView(Expression<Func<UsersFavorites, bool>> condition)
        {
            // Where on an IQueryable is deferred, so the condition is translated to SQL only when
            // the result is enumerated.
            return context.UserFavoritesView.Where(condition);
        }
    }
}
