/*
 * Repository for Order entities, built on the generic base Repository with no members of its own.
 */
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    /// <summary>
    /// Order Repository
    /// </summary>
    public class OrderRepository : Repository<Order>, IOrderRepository
    {
        public OrderRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }
    }
}
