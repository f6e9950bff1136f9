using MelriTro.DAL.Entities;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL.Repositories
{
    /// <summary>
    /// Class is used to impelement FileMetaInfo script file repository classes all methods
    /// </summary>
    public class FileMetaInfoScriptFileRepository : Repository<FR_MetaInfo_ScriptFiles>, IFileMetaInfoScriptFileRepository
    {
        /// <summary>
        /// Adds nothing to the generic repository for FR_MetaInfo_ScriptFiles.
        /// </summary>
        public FileMetaInfoScriptFileRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }

    }
}
