/*
 * Serves scheduler job detail records through the generic repository. It also holds the history
 * repository passed to its constructor and exposes it as a public property, so job history is
 * reachable from the same object.
 */
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using System.Data.Entity;
using MelriTro.DAL.IRepositories;
using System.Data.Entity.Core.Objects;

namespace MelriTro.DAL.Repositories
{
    public class SchedulerJobDetailsRepository : Repository<SchedulerJobDetails>, ISchedulerJobDetailsRepository
    {
        public IScheduledJobsHistoryRepository scheduledJobsHistoryRepository { get; set; }
        public SchedulerJobDetailsRepository(FinxDbContext finxDbContext,IScheduledJobsHistoryRepository scheduledJobsHistoryRepository) : base(finxDbContext)
        {
            this.scheduledJobsHistoryRepository = scheduledJobsHistoryRepository;
        }
    }
}
