/*
 * Binds license details records to the generic repository, adding no queries of its own.
 */
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class LicenseDetailsRepository : Repository<LicenseDetails>, ILicenseDetailsRepository
    {
        public LicenseDetailsRepository(FinxDbContext finxDbContext):base(finxDbContext)
        {

        }
    }
}
