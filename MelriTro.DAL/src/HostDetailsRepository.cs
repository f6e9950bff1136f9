/*
 * Binds host details records to the generic repository without adding any queries.
 */
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class HostDetailsRepository : Repository<HostDetails>, IHostDetailsRepository
    {
        public HostDetailsRepository(FinxDbContext finxDbContext):base(finxDbContext)
        {

        }
    }
}
