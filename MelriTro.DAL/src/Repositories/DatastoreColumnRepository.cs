/*
 * Repository for FR_FileInfo_ReferenceSchemaInfo entities on the generic Repository base; it adds
 * no queries and only keeps its own reference to the context it also passes to the base.
 */
using MelriTro.DAL.Entities;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL.Repositories
{
    /// <summary>
    /// Data Store column repository
    /// </summary>
    public class DataStoreColumnRepository : Repository<FR_FileInfo_ReferenceSchemaInfo>, IDataStoreColumnRepository
    {
        FinxDbContext _context;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="finxDbContext"></param>
        public DataStoreColumnRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
            _context = finxDbContext;
        }      

    }
}
