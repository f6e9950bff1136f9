using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    /// <summary>
    /// LicenseType Repository class to handle licenseType repository business logic
    /// </summary>
    public class LicenseTypeRepository : Repository<LicenseType>, ILicenseTypeRepository
    {
        /// <summary>
        /// Holds no queries of its own; all access goes through the base Repository.
        /// </summary>
        public LicenseTypeRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }
    }
}
