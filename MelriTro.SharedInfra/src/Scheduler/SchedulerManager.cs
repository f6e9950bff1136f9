/*
 * Declares the database job statuses and the scheduler contract: execute, invoke a job by id and
 * key with data, and update job status by process id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelriTro.SharedInfra.Scheduler
{
    public enum DBJobStatus
    {
       NotStarted = 0,
       /// <summary>
       /// Created aliases NotStarted, so both equal 0 and a stored 0 cannot tell them apart.
       /// </summary>
       Created = NotStarted,
       InProgress=1,
       Waiting=2,
       Completed=3,
       Error=4,
       Cancelled = 5

    }

    public interface ISchedulerManager
    {
        Task Execute();
        Task<bool> SchedulerInvoke(Guid JobId, string Key, Dictionary<string, object> Data);
        Task<bool> UpdateJobDetailsbyProcessId(DBJobStatus jobStatus, string jobMessage, Guid ProcessId);
    }
}
