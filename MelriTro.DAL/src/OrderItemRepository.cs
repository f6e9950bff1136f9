/*
 * Repository for OrderItem entities; all behaviour comes from the base Repository.
 */
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class OrderItemRepository : Repository<OrderItem>, IOrderItemRepository
    {
        public OrderItemRepository(FinxDbContext dbContext) : base(dbContext)
        {

        }
    }
}
