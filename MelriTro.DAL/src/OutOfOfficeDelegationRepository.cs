/*
 * Repository for OutOfOfficeDelegation entities; its only member passes the context to the base.
 */
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class OutOfOfficeDelegationRepository : Repository<OutOfOfficeDelegation>, IOutOfOfficeDelegationRepository
    {
        public OutOfOfficeDelegationRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }
    }
}
