using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    /// <summary>
    /// Capability Repository class to handle capability repository business logic
    /// </summary>
    public class CapabilityRepository : Repository<Capability>, ICapabilityRepository
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CapabilityRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }
    }
}
