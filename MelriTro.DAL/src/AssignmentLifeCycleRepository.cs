/*
 * Provides a repository for ASSIGNMENT_LifeCycle records on the shared generic Repository base,
 * and adds no members of its own.
 */
using MelriTro.DAL.Repositories;
using System.Data.Entity;
namespace MelriTro.DAL
{
    public class AssignmentLifeCycleRepository : Repository<ASSIGNMENT_LifeCycle>, IAssignmentLifeCycleRepository
    {
        public AssignmentLifeCycleRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }
    }
}
