/*
 * Exposes DataItemAccessUsers through the generic Repository base, adding only a constructor.
 */
using MelriTro.DAL.Entities;
using MelriTro.DAL.IRepositories;

namespace MelriTro.DAL.Repositories.UG
{
    public class DataItemAccessRepository : Repository<DataItemAccessUsers>, IDataItemAccessRepository
    {
        public DataItemAccessRepository(FinxDbContext finxDbContext) : base(finxDbContext) { }
    }
}
