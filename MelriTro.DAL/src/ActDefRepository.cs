using MelriTro.DAL.Entities;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    /// <summary>
    /// DB all methods related to ActDefs.
    /// </summary>
    public class ActDefRepository : Repository<ActDef>, IActDefRepository
    {
        /// <summary>
        /// The shared context is handed to the base class, which holds ActDef CRUD.
        /// </summary>
        public ActDefRepository(FinxDbContext finxDbContext)
            : base(finxDbContext)
        {
        }
    }
}
