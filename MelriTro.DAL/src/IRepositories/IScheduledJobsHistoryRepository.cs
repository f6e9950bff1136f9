using MelriTro.DAL.Entities;

namespace MelriTro.DAL.IRepositories
{
    /// <summary>
    /// Repository for the history of scheduled job runs.
    /// </summary>
    public interface IScheduledJobsHistoryRepository : IRepository<ScheduledJobsHistory>
    {
    }
}
