/*
 * Exposes zip file rows through the inherited generic repository operations over the shared
 * context, declaring only a constructor.
 */
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using System.Data.Entity;

namespace MelriTro.DAL.Repositories
{
    /// <summary>
    /// To work with Finx.FR_ZipFiles Table.
    /// </summary>
    public class ZipFileRepository : Repository<FR_ZipFiles>, IZipFileRepository
    {
        public ZipFileRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }
    }
}
