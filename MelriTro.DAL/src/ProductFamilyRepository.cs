using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    /// <summary>
    /// ProductFamilyRepository class to handle logic 
    /// to save and retrive product family
    /// </summary>
    public class ProductFamilyRepository : Repository<ProductFamily>, IProductFamilyRepository
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ProductFamilyRepository(FinxDbContext dbContext) : base(dbContext)
        {

        }
    }
}
