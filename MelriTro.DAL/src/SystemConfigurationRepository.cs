using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    /// <summary>
    /// SystemConfiguration repository 
    /// to handle SystemConfiguration specific operation
    /// </summary>
    public class SystemConfigurationRepository : Repository<SystemConfiguration>,ISystemConfigurationRepository
    {
        /// <summary>
        /// Has no configuration-specific queries; reads and writes go through the base Repository.
        /// </summary>
        public SystemConfigurationRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }
    }
}
