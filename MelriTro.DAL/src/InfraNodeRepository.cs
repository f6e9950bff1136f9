/*
 * Looks up single infrastructure nodes by name or by identifier, through its own reference to the
 * same context passed to the base.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL.Entities.UG;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class InfraNodeRepository : Repository<InfraNodeDetails>, IInfraNodeRepository
    {
        readonly FinxDbContext finxDbContext = null;

        public InfraNodeRepository(FinxDbContext dbContext) : base(dbContext)
        {
            finxDbContext = dbContext;
        }
        public async Task<InfraNodeDetails> CheckNode(string nodeName)
        {
            // SingleOrDefaultAsync yields null when no node has this name and throws when two or
            // more do, so a duplicate name makes the lookup fail.
            return await finxDbContext.InfraNodeDetails.Where(x => x.NodeName == nodeName).SingleOrDefaultAsync();
        }

        public async Task<InfraNodeDetails> GetNode(string nodeId)
        {
            // Id is compared in its text form, so nodeId must match exactly how Id renders as a
            // string; no match gives null.
            return await finxDbContext.InfraNodeDetails.Where(x => x.Id.ToString() == nodeId).SingleOrDefaultAsync();
        }
    }
}
