/*
 * Extends the SchedulerJobDetails repository with a settable history repository, so callers can
 * supply or replace it.
 */
using System.Linq.Expressions;
using MelriTro.DAL.Entities;

namespace MelriTro.DAL.IRepositories
{
    public interface ISchedulerJobDetailsRepository:IRepository<SchedulerJobDetails>
    {
        IScheduledJobsHistoryRepository scheduledJobsHistoryRepository { get; set; }
    }
}
