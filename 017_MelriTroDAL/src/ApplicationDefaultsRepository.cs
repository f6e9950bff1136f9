using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    /// <summary>
    /// Application Defaults Repository
    /// </summary>
    public class ApplicationDefaultsRepository : Repository<ApplicationDefaults>, IApplicationDefaultsRepository
    {
        /// <summary>
        /// Plain store for ApplicationDefaults, using only the base operations.
        /// </summary>
        public ApplicationDefaultsRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }
    }
}
