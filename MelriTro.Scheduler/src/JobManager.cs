/*
 * Creates scheduler job rows from a JobModel. AddJob chooses how many rows to write from the
 * execution type: one per enabled scheduler host for NewHosts, one cloned row for ScaleOut, or one
 * plain row otherwise. AddSchedulerJobDetails builds each row by mapping the model, stamping
 * creation fields and, when a cron expression is present, computing StartDate through
 * SchedulerCommonFunctions. Every job row is paired with a history row, and SaveChangesAsync is
 * called only when ExecuteSave is true.
 */
using System;
using Unity;
using AutoMapper;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.SharedInfra.Enums;
using MelriTro.Scheduler.CommonFunctions;
using MelriTro.DAL;
using MelriTro.DAL.IRepositories;

namespace MelriTro.Scheduler
{
    /// <summary>
    /// Class providing methods for job creation
    /// </summary>
    public class JobManager: IJobManager
    {
        /// <summary>
        /// The Logger 
        /// </summary>
        private readonly ILogger<JobManager> Logger;
        /// <summary>
        /// The SchedulerJobDetailsRepository interface
        /// </summary>
        private readonly ISchedulerJobDetailsRepository iSchedulerJobDetailsRepository = null;
        /// <summary>
        /// The Unity container
        /// </summary>
        private IUnityContainer container = null;
        /// <summary>
        /// The InfraService repository interface
        /// </summary>
        private readonly IInfraServiceRepository infraServiceRepository = null;
        
        public JobManager(IUnityContainer container, ILogger<JobManager> Logger, FinxDbContext context,
            IInfraServiceRepository infraServiceRepository, ISchedulerJobDetailsRepository iSchedulerJobDetailsRepository, ISchedulerManager schedulerManager)
        {
            this.container = container;
            this.Logger = Logger;
            this.iSchedulerJobDetailsRepository = iSchedulerJobDetailsRepository;
            this.infraServiceRepository = infraServiceRepository;
        }

        /// <summary>
        /// Adds the job to execution queue.
        /// </summary>
        /// <param name="jobModel">The job</param>
        public async Task<bool> AddJob(JobModel jobModel, bool ExecuteSave = false, byte jobExecutionType = (byte)JobExecutionType.LocalHost)
        {
            Logger.LogDebug("Entering AddJob");
            SchedulerJobDetails schedulerJobDetails;

            //scale-out w.r.t Host: Eg. Cancel-Task
            if (jobExecutionType == (byte)JobExecutionType.NewHosts)
            {
                // NewHosts targets the infra entries that are enabled and of scheduler resource
                // type, identified by their node names.
                List<string> HostList = new List<string>();
                //Active Hosts of processing node
                List<InfraServiceDetails> hosts = infraServiceRepository.Get(x => x.State == (byte)EnumInfraState.Enabled
                 && x.ResourceType == (byte)EnumInfraResourceType.Scheduler)
                    .ToList();
                foreach (InfraServiceDetails host in hosts)
                {
                    HostList.Add(host.InfraNode.NodeName);
                }

                int hostCount = HostList.Count;
                // Each host gets its own row: a fresh Guid replaces the mapped ID so the clones
                // have distinct keys, and ProcessingHost names that host. With no enabled hosts
                // nothing is added, yet the method still logs success and returns true.
                for (int i = 0; i < hostCount; i++)
                {
                    schedulerJobDetails = AddSchedulerJobDetails(jobModel);
                    schedulerJobDetails.ID = System.Guid.NewGuid();
                    schedulerJobDetails.ProcessingHost = HostList[i];
                    schedulerJobDetails.HostType = (byte)(JobHostType.Cloned);
                    iSchedulerJobDetailsRepository.Add(schedulerJobDetails);
                    SchedulerCommonFunctions.AddJobHistory(schedulerJobDetails,
                        iSchedulerJobDetailsRepository);
                }
            }
            else if (jobExecutionType == (byte)JobExecutionType.ScaleOut)
            {
                schedulerJobDetails = AddSchedulerJobDetails(jobModel);
                // ScaleOut keeps the mapped ProcessingHost unless the model supplies one.
                if (jobModel.ProcessingHost != null)
                {
                    schedulerJobDetails.ProcessingHost = jobModel.ProcessingHost;
                }
                schedulerJobDetails.HostType = (byte)(JobHostType.Cloned);
                iSchedulerJobDetailsRepository.Add(schedulerJobDetails);
                SchedulerCommonFunctions.AddJobHistory(schedulerJobDetails,
                        iSchedulerJobDetailsRepository);
            }
            else
            {
                //LocalHost → New Job
                schedulerJobDetails = AddSchedulerJobDetails(jobModel);
                // Any other jobExecutionType value, the LocalHost default included, lands here.
                schedulerJobDetails.HostType = (byte)(JobHostType.NotApplicable);
                iSchedulerJobDetailsRepository.Add(schedulerJobDetails);
                SchedulerCommonFunctions.AddJobHistory(schedulerJobDetails,
                        iSchedulerJobDetailsRepository);
            }


            // When ExecuteSave is false, no save is issued here.
            if (ExecuteSave)
            {
                await iSchedulerJobDetailsRepository.SaveChangesAsync();
            }
            Logger.LogInformation("Job Added to SchedulerJobDetails with id:successfully");
            Logger.LogDebug("Leaving AddJob");
            return true;
        }
      
        /// <summary>
        /// Adds the scheduler job details.
        /// </summary>
        /// <param name="jobModel">The job.</param>
        private SchedulerJobDetails AddSchedulerJobDetails(JobModel jobModel)
        {
            Logger.LogDebug("Entering AddSchedulerJobDetails");
            SchedulerJobDetails schedulerJobDetails = new SchedulerJobDetails();

            schedulerJobDetails = SchedulerMap.mapper.Map<JobModel, SchedulerJobDetails>(jobModel);
            // Every new row starts in Created status, with creator and modifier both set to the
            // model's CreatedBy and both dates set to the current UTC time.
            schedulerJobDetails.Status = (byte)DBJobStatus.Created;
            schedulerJobDetails.CreatedBy = jobModel.CreatedBy;
            schedulerJobDetails.ModifiedBy = jobModel.CreatedBy;
            schedulerJobDetails.CreatedDate = System.DateTime.UtcNow;
            schedulerJobDetails.ModifiedDate = System.DateTime.UtcNow;
            // These fields are set again after mapping, so they take the model's values whatever
            // the mapping produced.
            schedulerJobDetails.SolutionType = jobModel.SolutionType;
            schedulerJobDetails.EndDate = jobModel.EndDate;
            schedulerJobDetails.FrequencyRule = jobModel.FrequencyRule;

            // With a cron expression, StartDate becomes the next run after the model's StartDate.
            // Example: a daily 9:30 cron on a start date whose 9:30 has already passed gives 9:30
            // the next day. A malformed cron makes ValidateCronString throw ArgumentException,
            // which leaves AddJob. Without one, StartDate stays as mapped.
            if (!string.IsNullOrEmpty(jobModel.CronExpression))
            {
                schedulerJobDetails.CronExpression = jobModel.CronExpression;
                DateTime jobExecutionTime = jobModel.StartDate;
                schedulerJobDetails.StartDate = SchedulerCommonFunctions.GetExecutionTimeFromCron(jobExecutionTime, jobModel.CronExpression);
            }
            Logger.LogDebug("Exiting AddSchedulerJobDetails");
            return schedulerJobDetails;
        }

    }
}
