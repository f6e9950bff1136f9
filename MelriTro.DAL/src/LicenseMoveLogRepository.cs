/*
 * Binds license move log records to the generic repository, adding no queries of its own.
 */
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class LicenseMoveLogRepository : Repository<LicenseMovesLog>, ILicenseMoveLogRepository
    {
        public LicenseMoveLogRepository(FinxDbContext finxDbContext):base(finxDbContext)
        {

        }
    }
}
