/*
 * Binds foundation records to the generic repository, passing the context to its base unchanged.
 */
using System.Data.Entity;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class FoundationRepository : Repository<Foundation>, IFoundationRepository
    {
        public FoundationRepository(FinxDbContext dbContext) : base(dbContext)
        {
        }
    }
}
