using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;

namespace MelriTro.DAL.Repositories
{
    public class FileInfoDataRepository : Repository<FR_FileInfo_ReferenceData>, IFileInfoDataRepository
    {
        #region constructors and destructors
        public FileInfoDataRepository(FinxDbContext dbContext)
            : base(dbContext)
        {
        }
        #endregion
        public async Task<bool> DeleteAsync(Expression<System.Func<FR_FileInfo_ReferenceData, bool>> condition)
        {
            // Every row that shares a ScriptId with a matched row is deleted, not only the matched
            // rows.
            var scriptId = await pp.FR_FileInfo_ReferenceData.Where(condition).Select(x => x.ScriptId).ToListAsync();
            // The removal is only staged here; it takes effect when the context is saved.
            pp.FR_FileInfo_ReferenceData.RemoveRange(pp.FR_FileInfo_ReferenceData.Where(x => scriptId.Contains(x.ScriptId)));

            return true;
        }
    }
}
