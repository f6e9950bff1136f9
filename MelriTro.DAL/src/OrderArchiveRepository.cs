/*
 * Repository for OrderArchive entities, adding nothing beyond the base Repository's members.
 */
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    /// <summary>
    /// OrderArchiveRepository
    /// </summary>
    public class OrderArchiveRepository : Repository<OrderArchive>, IOrderArchiveRepository
    {
        public OrderArchiveRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }
    }
}
