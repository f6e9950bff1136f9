using MelriTro.DAL.Entities;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    /// <summary>
    ///  Methods handling Title related DB access    
    ///  Inherits base repository class with CRUD methods operating on Title table
    /// </summary>
    public class TitleRepository : Repository<Title>, ITitleRepository
    {
        /// <summary>
        /// DI via base class
        /// </summary>
        /// <param name="finxDbContext">Entfx DB context</param>
        public TitleRepository(FinxDbContext finxDbContext)
            : base(finxDbContext)
        {

        }
    }
}
