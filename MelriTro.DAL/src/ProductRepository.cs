/*
 * Repository for Product entities with nothing beyond what the base Repository supplies.
 */
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class ProductRepository : Repository<Product>, IProductRepository
    {

        public ProductRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }





    }
}
