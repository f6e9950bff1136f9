/*
 * Exposes image rows through the generic repository's query, add, update, delete and save methods,
 * adding none of its own.
 */
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using System.Data.Entity;
using MelriTro.DAL.Entities.WF;

namespace MelriTro.DAL.Repositories
{
    public class ImageRepository : Repository<FR_Image>, IImageRepository
    {
        public ImageRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }
    }
}
