/*
 * Stages reference-data deletes, data-template blob and info inserts on the shared context, and
 * works out the version and template id for the next upload of a template. Nothing is saved here;
 * the caller must save the context for any staged change to reach the database.
 */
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
            var scriptId = await context.FR_FileInfo_ReferenceData.Where(condition).Select(x => x.ScriptId).ToListAsync();
            // The removal is only staged here; it takes effect when the context is saved.
            context.FR_FileInfo_ReferenceData.RemoveRange(context.FR_FileInfo_ReferenceData.Where(x => scriptId.Contains(x.ScriptId)));

            return true;
        }

        public System.Guid AddSchemaFileBlob(FR_FileBlob_DataTemplates schemaFileBlob)
        {
            // An empty FileID is replaced by a new Guid, so the returned id is never Guid.Empty; a
            // preset id is kept.
            if (schemaFileBlob.FileID == System.Guid.Empty)
                schemaFileBlob.FileID = System.Guid.NewGuid();
            context.FR_FileBlob_DataTemplates.Add(schemaFileBlob);
            return schemaFileBlob.FileID;
        }

        public FR_FileInfo_DataTemplates GetLatestDataTemplatesFileInfoBySchemaGUID(System.Guid? teamspaceId, string fileName, out short version, out System.Guid dataTemplateId)
        {
            // Only rows flagged IsLatest count, and if several are flagged the highest Version
            // wins.
            var latest = context.FR_FileInfo_DataTemplates.Where(x => x.TeamspaceId == teamspaceId && x.FileName == fileName && x.IsLatest)
                .OrderByDescending(x => x.Version).FirstOrDefault();
            // Example: a latest row at version 3 gives version 4 and reuses its DataTemplateID; no
            // match gives version 1 and a fresh id.
            version = (short)(latest == null ? 1 : latest.Version + 1);
            dataTemplateId = latest == null ? System.Guid.NewGuid() : latest.DataTemplateID;
            return latest;
        }

        public FR_FileInfo_DataTemplates Add(FR_FileInfo_DataTemplates entity)
        {
            return context.FR_FileInfo_DataTemplates.Add(entity);
        }
    }
}
