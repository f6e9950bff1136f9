using MelriTro.DAL.Entities;
using MelriTro.DAL.IRepositories;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL.Repositories
{
    /// <summary>
    /// Class is used to impelement FileBlob script repository classes all methods
    /// </summary>
    public class FileBlobScriptRepository : Repository<FR_FileBlob_ScriptFiles>, IFileBlobScriptRepository
    {
        /// <summary>
        /// Adds nothing to the generic repository for FR_FileBlob_ScriptFiles.
        /// </summary>
        public FileBlobScriptRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }
    }
}
