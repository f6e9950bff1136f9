/*
 * Binds department records to the generic repository, passing the context on to its base.
 */
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    public class DepartmentRepository : Repository<Department>, IDepartmentRepository
    {
        public DepartmentRepository(FinxDbContext finxDbContext):base(finxDbContext)
        {

        }
    }
}
