/*
 * Declares scheduler job operations. These add jobs as a batch or one reference-data job, and read
 * jobs, filtered system jobs and a process's transaction-posting job. They also update a job or
 * its status and check whether a process's job may be edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.SharedInfra.IServices
{
    public interface ISchedulerService
    {
        Task<ServiceResponse<bool>> AddJob(List<ScheduleJobDetail> scheduleJobDetails);
        Task<ServiceResponse<List<SchedulerJobGet>>> GetJob();
        Task<ServiceResponse<SchedulerJobGet>> GetTransactionPostingJob(Guid processId);
        ServiceResponse<IQueryable<SystemJobDetailsGet>> GetAllSystemJobs(Expression<Func<SchedulerJobDetails, bool>> condition = null);

        Task<ServiceResponse<bool>> UpdateJob(SchedulerJobUpdateModel schedulerJobUpdateModel);
        Task<ServiceResponse<bool>> UpdateJobStatus(Guid jobStatus, DBJobStatus dBJobStatus);

        Task<ServiceResponse<List<SchedulerJobDetails>>> GetJobsFromProcessId(Guid ProcessID);

        Task<ServiceResponse<bool>> AddReferenceDataJob(ScheduleJobDetail scheduleJobDetails);
        
        /// <summary>
        /// Unlike the other members, CanEditJob returns a bare bool with no ServiceResponse
        /// wrapper.
        /// </summary>
        bool CanEditJob(Guid processId);

    }
}
