/*
 * Binds application master records to the generic repository without adding any queries of its
 * own.
 */
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class ApplicationMasterRepository : Repository<ApplicationMaster>, IApplicationMasterRepository
    {
        public ApplicationMasterRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }
    }
}
