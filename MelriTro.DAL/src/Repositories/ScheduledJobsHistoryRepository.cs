/*
 * Binds scheduled job history records to the generic repository, so all reads, writes and saves
 * come from the base class.
 */
using System.Data.Entity;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using MelriTro.DAL.IRepositories;

namespace MelriTro.DAL.Repositories
{
    public class ScheduledJobsHistoryRepository : Repository<ScheduledJobsHistory>, IScheduledJobsHistoryRepository
    {
        public ScheduledJobsHistoryRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }
    }
}
