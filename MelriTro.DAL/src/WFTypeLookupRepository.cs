/*
 * Repository for WFTypeLookup rows that adds no members of its own. All of its behaviour comes
 * from the base repository, built on the given context.
 */
#region

using MelriTro.DAL.Repositories;

#endregion

namespace MelriTro.DAL
{
    public class WFTypeLookupRepository : Repository<WFTypeLookup>, IWFTypeLookupRepository
    {
        #region ctor

        public WFTypeLookupRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }

        #endregion

        #region IWFTypeLookupRepository interface implementation

        #endregion
    }
}
