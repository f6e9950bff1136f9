/*
 * Exposes UserProfile entities through the generic base repository, adding only a constructor that
 * passes the context on.
 */
using MelriTro.DAL.Entities;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class UserProfileRepository : Repository<UserProfile>, IUserProfileRepository
    {
        public UserProfileRepository(FinxDbContext finxDbContext)
            : base(finxDbContext)
        {

        }
    }
}
