/*
 * Looks up single infrastructure services, either by name within one node or by identifier,
 * through its own reference to the context passed to the base.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL.Entities.UG;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class InfraServiceRepository : Repository<InfraServiceDetails>, IInfraServiceRepository
    {
        readonly FinxDbContext finxDbContext = null;
        public InfraServiceRepository(FinxDbContext dbContext) : base(dbContext)
        {
            finxDbContext = dbContext;
        }
        public async Task<InfraServiceDetails> CheckService(string serviceName, string nodeId)
        {
            // Both conditions must hold, so one service name may exist on several nodes; a
            // duplicate within one node makes SingleOrDefaultAsync throw, and no match gives null.
            return await finxDbContext.InfraServiceDetails.Where(x => x.ServiceName == serviceName && x.NodeId.ToString() == nodeId).SingleOrDefaultAsync();
        }

        public async Task<InfraServiceDetails> GetService(string serviceId)
        {
            // Id and serviceId are compared as text; no match yields null.
            return await finxDbContext.InfraServiceDetails.Where(x => x.Id.ToString() == serviceId).SingleOrDefaultAsync();
        }
    }
}
