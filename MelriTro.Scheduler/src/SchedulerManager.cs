/*
 * Polls the job table for due jobs, runs each one through a concurrency-limited task factory, and
 * writes every status change back to the database. Execute guards against overlapping polls with a
 * static flag and hands off to PickAndExecuteJobs, which starts ExecuteJob per job id and waits in
 * TriggerDuration slices before polling again. ExecuteJob claims a Created row, writes the next
 * occurrence of a recurring job through AddRecurringJob and AddSchedulerJobDetails, resolves the
 * IJob registered under the row's ClassName and feeds its JobResponse into UpdateJobDetails with
 * retries. SchedulerInvoke and ExecuteCallBack resume a Waiting job with new data in the same way,
 * and UpdateJobDetailsbyProcessId sets the status of every non-Completed job sharing a ProcessId.
 * The configuration limits, the task scheduler and the running flag are static, so every instance
 * in the process shares them.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.DAL.IRepositories;
using MelriTro.DAL.Repositories;
using MelriTro.Scheduler.CommonFunctions;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.Scheduler
{
    public class SchedulerManager : ISchedulerManager
    {
        private readonly ILogger<SchedulerManager> Logger;
        /// <summary>
        /// Used at run time as well as at construction: it resolves a repository for each started
        /// task and the IJob implementation for each job.
        /// </summary>
        private IUnityContainer container = null;
        /// <summary>
        /// Replaced by every constructor call; tasks already queued keep running on the scheduler
        /// they were started on.
        /// </summary>
        public static LimitedConcurrencyLevelTaskScheduler SchedulerThreadWithConcurrencyControl;
        public static System.Threading.Tasks.TaskFactory SchedulerThreadTaskFactory;
        /// <summary>
        /// Together with MaxConcurrencyLevel this caps how many job ids each batch starts, and half
        /// of it decides when the database is polled again.
        /// </summary>
        public static int CoreCount = Environment.ProcessorCount; // this is number of cores available for job
        /// <summary>
        /// Written into ProcessingHost to claim a job for this machine; the polling query only
        /// returns rows whose ProcessingHost is null or equal to this value.
        /// </summary>
        public static string Hostname = Environment.MachineName;

        /// <summary>
        /// Static, so it is shared by every instance: set inside the polling loop once jobs are
        /// found and cleared in its finally block; Execute skips polling while it is true.
        /// </summary>
        public static bool IsSchedulerRunning = false;

        /// <summary>
        /// A zero in any of these four makes the constructor reload all of them from configuration;
        /// after that they hold for the life of the process.
        /// </summary>
        public static int  MaxJobSelect; // max no of jobs to pick per call
        /// <summary>
        /// Used as the timeout of Task.WaitAll, so each batch waits at most this long before
        /// finished tasks are cleared and the database may be polled again.
        /// </summary>
        public static int TriggerDuration; // milliseconds to wait after task run
        public static int MaxConcurrencyLevel; //max task we can allow
        /// <summary>
        /// ExecuteJob and ExecuteCallBack make MaxDBUpdateRetry + 1 attempts at UpdateJobDetails.
        /// </summary>
        public static int MaxDBUpdateRetry; // retry if db is not responding on update
        /// <summary>
        /// Tasks from earlier batches stay here until they finish, so the count checked after each
        /// wait includes them.
        /// </summary>
        public List<Task> TaskList = new List<Task>(); //holds running task
        /// <summary>
        /// Pause between failed UpdateJobDetails attempts; Thread.Sleep blocks the thread running
        /// the job for this long.
        /// </summary>
        public int RetryDurationInmilliSecs = 3000;

        private readonly IScheduledJobsHistoryRepository iScheduledJobsHistoryRepository;
        private readonly ISchedulerJobDetailsRepository iSchedulerJobDetailsRepository = null;
        private readonly ISystemConfigurationRepository iSystemConfigurationRepository = null;


        /// <summary>
        /// Instantiate Manager for taking job and the executing them
        /// </summary>
        /// <param name="container">currect container injected by Unity</param>
        /// <param name="Logger">logger for logging</param>
        /// <param name="iScheduledJobsHistoryRepository">custom repo for interact with jobs history table</param>
        /// <param name="iSchedulerJobDetailsRepository">custom repo for interact with jobs  table</param>
        public SchedulerManager(IUnityContainer container, ILogger<SchedulerManager> Logger, IScheduledJobsHistoryRepository iScheduledJobsHistoryRepository, ISchedulerJobDetailsRepository iSchedulerJobDetailsRepository, ISystemConfigurationRepository iSystemConfigurationRepository)
        {
            this.container = container;
            this.Logger = Logger;
            this.iScheduledJobsHistoryRepository = iScheduledJobsHistoryRepository;
            this.iSchedulerJobDetailsRepository = iSchedulerJobDetailsRepository;
            this.iSystemConfigurationRepository = iSystemConfigurationRepository;
            // Loads the four limits only while one is still zero; a stored value of 0 therefore
            // triggers a reload on every construction.
            if (MaxConcurrencyLevel == 0 || MaxDBUpdateRetry == 0 || MaxJobSelect == 0|| TriggerDuration==0)
            {
                // Reads all four keys of the Scheduler category in one query as key/value pairs.
                var result = iSystemConfigurationRepository.Get(y => ((y.ConfigKey == "MaxDBUpdateRetry" || y.ConfigKey == "MaxConcurrency" || y.ConfigKey == "TriggerDuration" || y.ConfigKey == "MaxJobSelect") && y.Category == "Scheduler")).Select(y => new { Key = y.ConfigKey, Value = y.ConfigValue }).ToList();
                // Each missing key falls back to a default: MaxConcurrency 10, MaxDBUpdateRetry 3,
                // MaxJobSelect 30, TriggerDuration 5000 ms. Values go through Convert.ToInt16, so
                // a stored value that is not a number or lies outside -32768..32767 throws here.
                MaxConcurrencyLevel = result.Where(x => x.Key == "MaxConcurrency")?.FirstOrDefault() == null ? 10 : Convert.ToInt16(result.Where(x => x.Key == "MaxConcurrency")?.FirstOrDefault().Value);
                MaxDBUpdateRetry = result.Where(x => x.Key == "MaxDBUpdateRetry")?.FirstOrDefault() == null ? 3 : Convert.ToInt16(result.Where(x => x.Key == "MaxDBUpdateRetry")?.FirstOrDefault().Value);
                MaxJobSelect = result.Where(x => x.Key == "MaxJobSelect")?.FirstOrDefault() == null ? 30 : Convert.ToInt16(result.Where(x => x.Key == "MaxJobSelect")?.FirstOrDefault().Value);
                TriggerDuration= result.Where(x => x.Key == "TriggerDuration")?.FirstOrDefault() == null ? 5000 : Convert.ToInt16(result.Where(x => x.Key == "TriggerDuration")?.FirstOrDefault().Value);
            }
            // Built after the limits are known, so the scheduler's concurrency cap equals
            // MaxConcurrencyLevel.
            SchedulerThreadWithConcurrencyControl = new LimitedConcurrencyLevelTaskScheduler(MaxConcurrencyLevel);
            SchedulerThreadTaskFactory = new System.Threading.Tasks.TaskFactory(SchedulerThreadWithConcurrencyControl);
            //we create seperate taskFactory so that we can set concurransy level.
        }

        /// <summary>
        /// Entry function for pagflow job manager
        /// </summary>
        public async Task Execute()
        {
            Logger.LogDebug("Entering Job manager Execute");
            // While a polling loop is still in progress, this call returns without picking
            // anything.
            if (!IsSchedulerRunning)
            {
                Logger.LogDebug("Job not running picking new jobs");
                try
                {
                    await PickAndExecuteJobs();
                }
                catch (Exception ex)
                {
                    // Exceptions from polling are logged here, so this method does not throw
                    // because of them.
                    Logger.LogError("Error in execution job manager", ex);
                }
            }
            Logger.LogDebug("Leaving Job manager Execute");
        }

        /// <summary>
        /// function will take job from db and execute them in background in seperate thread
        /// </summary>
        public async Task PickAndExecuteJobs()
        {
            Logger.LogDebug("Entering PickAndExecuteJobs");
            List<Guid> JobIdList; // to hold job id
            List<Guid> JobIdListFiltered; // to hold paritial job id
            int MaxThreadCount;  // how many thread can run at a time , if job list is greater than these we take partial list
            // Due jobs are those whose start time has passed, that are still Created, and that are
            // either unclaimed or claimed by this host; at most MaxJobSelect ids are returned, and
            // only ids, so each task reloads its own row.
            JobIdList = (await iSchedulerJobDetailsRepository.Get(x => ((x.StartDate <= DateTime.UtcNow) && (x.Status == (int)DBJobStatus.Created)) && (x.ProcessingHost==null || x.ProcessingHost==Hostname))
                                .OrderBy(x => x.StartDate).OrderBy(x => x.Priority).Select(x => x.ID).Take(MaxJobSelect).ToListAsync());

            // here we are taking job which immidate need to run or jobs that are recurring .. and then taking maxjobselect no of record;

            if (MaxConcurrencyLevel > CoreCount) MaxThreadCount = CoreCount; else MaxThreadCount = MaxConcurrencyLevel;
            // MaxThreadCount is the smaller of MaxConcurrencyLevel and CoreCount; for example 10
            // configured on an 8-core machine gives batches of 8 ids.
            try
            {
            // The loop continues while ids remain, either left over from the previous list or
            // fetched by the re-poll below; it ends when the list is empty and no re-poll
            // happened, or when a re-poll returned nothing.
            while (JobIdList != null && JobIdList.Count() > 0)
            {
                // Set only once there is work, so an empty first poll leaves the flag false.
                IsSchedulerRunning = true;
                // Takes the first MaxThreadCount ids; the rest wait for later passes.
                JobIdListFiltered = JobIdList.Take(MaxThreadCount).ToList();  // taking partial list
                foreach (var jobid in JobIdListFiltered)
                {
                    try
                    {
                        Logger.LogDebug("time start thread" + DateTime.UtcNow.Ticks.ToString());
                        // StartNew with an async lambda yields a Task<Task>; Unwrap returns a task
                        // that completes only when ExecuteJob itself finishes, which is what
                        // WaitAll below waits on. Each job gets a repository resolved from the
                        // container rather than the injected field.
                        Task thr = SchedulerThreadTaskFactory.StartNew(async () =>
                         {
                             await ExecuteJob(jobid, container.Resolve<ISchedulerJobDetailsRepository>());
                         }).Unwrap();
                        Logger.LogDebug("Task Status " + thr.Status.ToString());
                        TaskList.Add(thr);
                        // Removed only after a successful start; if StartNew throws, the id stays
                        // in the list and is taken again in the next pass.
                        JobIdList.Remove(jobid);
                        thr = null;
                    }
                    catch (Exception exceptionObj)
                    {
                        Exception ex = exceptionObj;
                        Logger.LogError("Error encountered in picking and executing job", ex);
                    }


                }
                Logger.LogDebug("time before wait" + DateTime.UtcNow.Ticks.ToString());
                // Blocks this thread until every tracked task finishes or TriggerDuration elapses,
                // whichever comes first; it is one bounded wait for the whole list, not a timeout
                // per task.
                Task.WaitAll(TaskList.ToArray(), TriggerDuration); // wait for timer, task will be rerun if any task completed before this time
                Logger.LogDebug("time after wait" + DateTime.UtcNow.Ticks.ToString());
                TaskList.RemoveAll(x => x.Status == TaskStatus.RanToCompletion || x.Status == TaskStatus.Faulted || x.Status == TaskStatus.Canceled);  // clearing the completed task , other wise task will be rerun if WaitAny() return immediately because of status completed
                // Re-polls only when at most half the cores are busy; with 8 cores that means 4 or
                // fewer running tasks, and with 7 cores 3 or fewer. Otherwise the leftover ids are
                // used, and if none are left the loop ends while tasks may still be running.
                if (TaskList.Count() <= CoreCount/2)
                {

                    // Replaces the list outright, so unstarted ids from the old list are dropped
                    // unless the query returns them again; a row whose task has not yet saved
                    // InProgress can come back, and a second ExecuteJob for it proceeds only if
                    // the row is still Created when that call loads it.
                    JobIdList = (await iSchedulerJobDetailsRepository.Get(x => ((x.StartDate <= DateTime.UtcNow) && (x.Status == (int)DBJobStatus.Created)) && (x.ProcessingHost == null || x.ProcessingHost == Hostname))
                        .OrderBy(x => x.StartDate).OrderBy(x => x.Priority).Select(x => x.ID).Take(MaxJobSelect).ToListAsync());
                }
                JobIdListFiltered = null;
            }
            }
            finally
            {
            // Cleared once no due jobs are left or the loop fails, so Execute can start a new picking loop.
            IsSchedulerRunning = false;
            }
            Logger.LogDebug("Leaving PickAndExecuteJobs");
        }

        /// <summary>
        /// This wil update the job details in database
        /// </summary>
        /// <param name="response">Callback data from Scheduler</param>
        /// <param name="iSchedulerJobDetailsRepository">object of scheduler repo to save to DB</param>
        /// <returns></returns>
        public async Task<bool> UpdateJobDetails(JobResponse response, ISchedulerJobDetailsRepository iSchedulerJobDetailsRepository)
        {
            Logger.LogDebug("Entering UpdateJobDetails");
            SchedulerJobDetails Job = null;
            // Each status case loads the row only from the states it may leave, applies the
            // change, adds history and saves; no matching row, a status without a case, or an
            // exception all return false, which ExecuteJob and ExecuteCallBack retry.
            try
            {
                JobStatus JobStatus = response.status;
                switch (JobStatus)
                {
                    case JobStatus.Completed:
                        Job = await iSchedulerJobDetailsRepository.Get(x => x.ID == response.JobId && (x.Status == (int)DBJobStatus.InProgress || x.Status == (int)DBJobStatus.Waiting)).SingleOrDefaultAsync();
                        //when multiple instance running retry is there which will cause problem as status will be completed and will update again, so adding status in where
                        if (Job != null)
                        {
                            // CompletionDate is set only on this path; the other cases leave it
                            // unchanged.
                            Job.CompletionDate = DateTime.UtcNow;
                            Job.Status = (int)DBJobStatus.Completed;
                            Job = await UpdateJob(response, Job, iSchedulerJobDetailsRepository);
                            Logger.LogDebug("Entering AddJobHistory");
                            // History is added before SaveChangesAsync, so whatever it records
                            // through this repository is saved in the same call as the status
                            // change.
                            SchedulerCommonFunctions.AddJobHistory(Job, iSchedulerJobDetailsRepository);
                            Logger.LogDebug("Exiting AddJobHistory");
                            await iSchedulerJobDetailsRepository.SaveChangesAsync();
                            Logger.LogDebug("Leaving UpdateJobDetails");
                            return true;
                        }
                        else
                        {
                            Logger.LogError("no Job found to update status with ID " + response.JobId);
                        }
                        break;
                    case JobStatus.Error:
                        // Error is accepted from any state except Completed, so a finished job
                        // cannot be turned into an error.
                        Job = await iSchedulerJobDetailsRepository.Get(x => x.ID == response.JobId && x.Status != (int)DBJobStatus.Completed).SingleOrDefaultAsync();
                        if (Job != null)
                        {
                            Job.Status = (int)DBJobStatus.Error;
                            Job = await UpdateJob(response, Job, iSchedulerJobDetailsRepository);
                            Logger.LogDebug("Entering AddJobHistory");
                            SchedulerCommonFunctions.AddJobHistory(Job, iSchedulerJobDetailsRepository);
                            Logger.LogDebug("Exiting AddJobHistory");
                            await iSchedulerJobDetailsRepository.SaveChangesAsync();
                            Logger.LogDebug("Leaving UpdateJobDetails");
                            return true;
                        }
                        else
                        {
                            Logger.LogError("no Job found to update status with ID " + response.JobId);
                        }
                        break;
                    case JobStatus.Waiting:
                        // Waiting is accepted only from InProgress; ExecuteCallBack later moves
                        // the row back to InProgress when the external data arrives.
                        Job = await iSchedulerJobDetailsRepository.Get(x => x.ID == response.JobId && x.Status == (int)DBJobStatus.InProgress).SingleOrDefaultAsync();
                        if (Job != null)
                        {
                            Job.Status = (int)DBJobStatus.Waiting;
                            Job = await UpdateJob(response, Job, iSchedulerJobDetailsRepository);
                            Logger.LogDebug("Entering AddJobHistory");
                            SchedulerCommonFunctions.AddJobHistory(Job, iSchedulerJobDetailsRepository);
                            Logger.LogDebug("Exiting AddJobHistory");
                            await iSchedulerJobDetailsRepository.SaveChangesAsync();
                            Logger.LogDebug("Leaving UpdateJobDetails");
                            return true;
                        }
                        else {
                            Logger.LogError("no Job found to update status with ID " + response.JobId);
                        }
                        break;
                    case JobStatus.Reschedule:
                        // Reschedule matches the id in any state, Completed included.
                        Job = await iSchedulerJobDetailsRepository.Get(x => x.ID == response.JobId).SingleOrDefaultAsync();
                        if (Job != null)
                        {
                            // Returning the row to Created with the new StartDate and no host lets
                            // any machine's polling query pick it up again once that time passes.
                            Job.Status = (int)DBJobStatus.Created;
                            Job.StartDate = response.RescheduleTime;
                            Job.ProcessingHost = null; // remove lock
                            Job = await UpdateJob(response, Job, iSchedulerJobDetailsRepository);
                            Logger.LogDebug("Entering AddJobHistory");
                            SchedulerCommonFunctions.AddJobHistory(Job, iSchedulerJobDetailsRepository);
                            Logger.LogDebug("Exiting AddJobHistory");
                            await iSchedulerJobDetailsRepository.SaveChangesAsync();
                            Logger.LogDebug("Leaving UpdateJobDetails");
                            return true;
                        }
                        else
                        {
                            Logger.LogError("no Job found to update status with ID " + response.JobId);
                        }
                        break;

                }
            }
            catch (Exception)
            {
                // The exception itself is not logged; the caller only sees false.
                Logger.LogError("Error updating job with ID " + response.JobId);

            }
            // Reached when no row matched, the status had no case, or an exception occurred.
            return false;
        }

        /// <summary>
        /// To update the data from call back
        /// </summary>
        /// <param name="response">Callback data</param>
        /// <param name="Job">omplete job object</param>
        /// <param name="iSchedulerJobDetailsRepository">job repo object to save DB</param>
        /// <returns></returns>
        private async Task<SchedulerJobDetails> UpdateJob(JobResponse response, SchedulerJobDetails Job, ISchedulerJobDetailsRepository iSchedulerJobDetailsRepository)
        {
            Logger.LogDebug("Entering UpdateJob");
            // Fills in only what the response supplies: Comments changes only for a non-empty
            // JobMessage, and JobData is replaced by the JSON of response.JobData only when that
            // is non-null. Nothing is saved here; the caller saves.
            Job.ModifiedDate = DateTime.UtcNow;
            Job.Comments = !string.IsNullOrEmpty(response.JobMessage) ? response.JobMessage : Job.Comments;
            // A non-null response.JobData replaces the whole stored JobData, including anything
            // ExecuteCallBack merged in earlier.
            Job.JobData = response.JobData != null ? JsonConvert.SerializeObject(response.JobData) : Job.JobData;
            Logger.LogDebug("Leaving UpdateJob");
            return Job;
        }

        /// <summary>
        /// Executes and updates  job
        /// </summary>
        /// <param name="JobDbObject">Complete Job</param>
        /// <param name="iSchedulerJobDetailsRepository">Job repo object </param>
        /// <param name="HostType">Host type from DB</param>
        /// <param name="cron">Cron</param>
        /// <returns></returns>
        public async Task<bool> AddRecurringJob(SchedulerJobDetails JobDbObject, ISchedulerJobDetailsRepository iSchedulerJobDetailsRepository, byte HostType, string cron)
        {
             Logger.LogDebug("Entering AddRecurringJob");
            SchedulerJobDetails schedulerJobDetails = new SchedulerJobDetails();
            // AddSchedulerJobDetails builds the next occurrence with a StartDate computed from
            // cron; the fields it leaves unset are filled in below.
            schedulerJobDetails = AddSchedulerJobDetails(JobDbObject, cron);
            schedulerJobDetails.CronExpression = cron;
            // Every occurrence points at the first job of the chain: A has no parent, so its
            // successor B gets A's ID, and B's successor C inherits A again from B.
            schedulerJobDetails.ReccuringJobParentId = JobDbObject.ReccuringJobParentId == null ? JobDbObject.ID : JobDbObject.ReccuringJobParentId;
            schedulerJobDetails.JobName = JobDbObject.JobName;
            schedulerJobDetails.HostType = JobDbObject.HostType;
            // Only for these host types does the next occurrence keep the current ProcessingHost
            // claim; otherwise the host is left as AddSchedulerJobDetails built it, which sets
            // none, so any host may pick it.
            if (HostType == (int)CroneType.All || HostType == (byte)CroneType.Instance)
            {
                schedulerJobDetails.ProcessingHost = JobDbObject.ProcessingHost;
            }

            // Adds the row and its history and saves both in one call; the method returns true or
            // throws.
            iSchedulerJobDetailsRepository.Add(schedulerJobDetails);
            Logger.LogDebug("Entering AddJobHistory");
            SchedulerCommonFunctions.AddJobHistory(schedulerJobDetails, iSchedulerJobDetailsRepository);
            Logger.LogDebug("Exiting AddJobHistory");
            await iSchedulerJobDetailsRepository.SaveChangesAsync();
            //to avoid concurrency issue
            Logger.LogDebug("Leaving AddRecurringJob");
            return true;
        }
        /// <summary>
        /// Executes and updates  job
        /// </summary>
        /// <param name="jobId">Job id</param>
        ///  <param name="iSchedulerJobDetailsRepository">object for Job repo to save changes</param>
        public async Task ExecuteJob(Guid jobId,ISchedulerJobDetailsRepository iSchedulerJobDetailsRepository)
        {
            Logger.LogDebug("Entering ExecuteJob");

            try
            {


                // Only a row still in Created is taken; if another task or host has already moved
                // it on, nothing is returned and the call just logs.
                SchedulerJobDetails Job = await iSchedulerJobDetailsRepository.Get(x => x.ID == jobId && x.Status == (int)DBJobStatus.Created).SingleOrDefaultAsync();
                JobResponse response = null;

                if (Job != null)
                {
                    Logger.LogDebug("Entering ExecuteJob: Setting Inprogress" + jobId + Job.ClassName);
                    // The claim is written before the job runs: InProgress, the processing time,
                    // and this host if none was set.
                    Job.Status = (int)DBJobStatus.InProgress;
                    Job.ModifiedDate = DateTime.UtcNow;
                    Job.ProcessingDate = DateTime.UtcNow;
                    if (Job.ProcessingHost == null)
                    {
                        Job.ProcessingHost = Hostname; // incase job start immediately we do nothave it as this was not in select query
                    }
                    // The cron is kept in a local because the row's CronExpression is cleared
                    // below; AddJobHistory runs before that, while the cron is still on the row.
                    string CronNutoken = Job.CronExpression;
                    Logger.LogDebug("Entering AddJobHistory");
                    SchedulerCommonFunctions.AddJobHistory(Job, iSchedulerJobDetailsRepository);
                    Logger.LogDebug("Exiting AddJobHistory");
                    if (!string.IsNullOrEmpty(Job.CronExpression))
                    {
                        //to differentiate between recurring, this is nutoken for recurring job
                        Job.CronExpression = "";
                    }
                    // This save commits the claim and the cleared cron first, so this row no
                    // longer carries a cron and will not spawn another occurrence if it is later
                    // rescheduled.
                    await iSchedulerJobDetailsRepository.SaveChangesAsync();

                    //this will create instance for recurring job in all nodes before actual job start 
                    if (!string.IsNullOrEmpty(CronNutoken))
                    {
                       // The next occurrence is saved before the job runs, so a failing run does
                       // not break the recurring chain.
                       await AddRecurringJob(Job, iSchedulerJobDetailsRepository, (byte)Job.HostType, CronNutoken);
                    }

                    if (Job.HostType == (byte)CroneType.All)
                    {
                        List<string> AllHosts = new List<string>();
                        foreach (string host in AllHosts)
                        {

                            SchedulerJobDetails SchedulerJobDetails = new SchedulerJobDetails();
                            SchedulerJobDetails = AddSchedulerJobDetails(Job, CronNutoken);
                            SchedulerJobDetails.JobName = Job.JobName + "_" + host;
                            SchedulerJobDetails.ProcessingHost = host;
                            SchedulerJobDetails.HostType = (byte)CroneType.Instance;
                            SchedulerJobDetails.CronExpression = null;
                            SchedulerJobDetails.ReccuringJobParentId = null;
                            iSchedulerJobDetailsRepository.Add(SchedulerJobDetails);
                            Logger.LogDebug("Entering AddJobHistory");
                            SchedulerCommonFunctions.AddJobHistory(SchedulerJobDetails, iSchedulerJobDetailsRepository);
                            Logger.LogDebug("Exiting AddJobHistory");
                        }
                        iSchedulerJobDetailsRepository.SaveChanges(); ;
                    }
                    Logger.LogDebug("SaveChangesAsync JobID" + Job.ID + DateTime.UtcNow.Ticks.ToString());

                    var ClassName = Job.ClassName.ToString();
                    // The implementation is the IJob registered in the container under the row's
                    // ClassName; if resolving throws, the outer catch only logs and the row stays
                    // InProgress as already saved.
                    IJob job = container.Resolve<IJob>(ClassName);
                    try
                    {
                        // The row is mapped to a new JobModel through SchedulerMap.mapper, so the
                        // job receives a model, not the tracked entity.
                        response = await job.Run(SchedulerMap.mapper.Map<SchedulerJobDetails, JobModel>(Job));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Job Execution failed", ex);
                        SchedulerJobDetails FailedJob = await iSchedulerJobDetailsRepository.Get(x => x.ID == jobId).SingleOrDefaultAsync(); // EF context is same , so this is the same object as Job
                        // After an exception the row is set to Error here and response stays null,
                        // so the retry loop below is skipped.
                        FailedJob.Status = (int)DBJobStatus.Error;
                        FailedJob.ModifiedDate = DateTime.UtcNow;
                        Logger.LogDebug("Entering AddJobHistory");
                        SchedulerCommonFunctions.AddJobHistory(Job, iSchedulerJobDetailsRepository);
                        Logger.LogDebug("Exiting AddJobHistory");
                        await iSchedulerJobDetailsRepository.SaveChangesAsync();
                    }
                    if (response != null)
                    {
                        bool IsDbUpdated = false;
                        int retry;
                        // MaxDBUpdateRetry + 1 attempts: with the default 3 that is 4 calls, each
                        // failure followed by a 3000 ms Thread.Sleep, so up to 12 seconds of
                        // sleeping before giving up.
                        for (retry = 0; retry < MaxDBUpdateRetry + 1; retry++)
                        {
                            IsDbUpdated = await UpdateJobDetails(response, iSchedulerJobDetailsRepository);
                            if (IsDbUpdated)
                                break;
                            Thread.Sleep(RetryDurationInmilliSecs);
                        }
                        if (!IsDbUpdated)
                        {
                            // A failed update is only logged; the row keeps whatever state was
                            // last saved.
                            Logger.LogError("could not update job with Retries. JobId: " + jobId);
                        }
                    }
                    Logger.LogDebug("Leaving ExecuteJob");

                }
                else
                {
                    Logger.LogError("no Job found to execute with ID " + jobId);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in executing job", ex);
            }

        }

        /// <summary>
        /// To call these methods to ouside worklfow in scheduler callback
        /// </summary>
        /// <param name="JobId">Job Id. to identify ur job</param>
        /// <param name="Key">Key for your data</param>
        /// <param name="Data">data which u want to bae to your job</param>
        /// <returns></returns>
        public async Task<bool> SchedulerInvoke(Guid JobId, string Key, Dictionary<string, dynamic> Data)
        {
            Logger.LogDebug("Entering SchedulerInvoke" + JobId);
            try
            {
                // The factory returns a Task<Task> that is awaited without Unwrap, so this await
                // ends once the lambda hands back its inner task, not when ExecuteCallBack
                // finishes; the method then returns true whatever the callback does.
                await SchedulerThreadTaskFactory.StartNew(async () =>
                {
                    // As in ExecuteJob, the callback gets a repository resolved from the container
                    // and runs on the concurrency-limited scheduler.
                    await ExecuteCallBack(JobId, container.Resolve<ISchedulerJobDetailsRepository>(), Key, Data);
                });
            }catch(Exception ex)
            {
                Logger.LogError("unable to execute SchedulerInvoke", ex);
            }
            Logger.LogDebug("Exiting SchedulerInvoke" + JobId);
            return true;
        }

        /// <summary>
        /// Resumes a job that reported Waiting: merges the supplied data into its JobData, marks it
        /// InProgress, calls the job's JobCallBack and handles the response as ExecuteJob does.
        /// </summary>
        private async Task ExecuteCallBack(Guid jobId, ISchedulerJobDetailsRepository iSchedulerJobDetailsRepository, string Key, Dictionary<string, dynamic> Data)
        {
            Logger.LogDebug("Entering ExecuteCallBack");
            try
            {
                // Only a Waiting row is resumed; a call for a job in any other state just logs.
                SchedulerJobDetails Job = await iSchedulerJobDetailsRepository.Get(x => x.ID == jobId && x.Status == (int)DBJobStatus.Waiting).SingleOrDefaultAsync();
                JobResponse response = null;
                if (Job != null)
                {
                    Job.Status = (int)DBJobStatus.InProgress;
                    Job.ModifiedDate = DateTime.UtcNow;
                    // Data is merged only when a Key is given and the row already has JobData;
                    // otherwise JobData stays as it was and Data is not stored.
                    if (!string.IsNullOrEmpty(Key) && !string.IsNullOrEmpty(Job.JobData))
                    {
                        // Merge example: JobData {"a":1} with Key "b" becomes {"a":1,"b":Data};
                        // with Key "a" the old value is replaced by Data.
                        Dictionary<object, object> UpdatedData = JsonConvert.DeserializeObject<Dictionary<object, object>>(Job.JobData);
                        if (UpdatedData.ContainsKey(Key))
                        {
                            UpdatedData[Key] = Data;
                        }
                        else
                        {
                            UpdatedData.Add(Key, Data);
                        }
                        Job.JobData = JsonConvert.SerializeObject(UpdatedData);
                        UpdatedData = null;
                    }
                    Logger.LogDebug("Entering AddJobHistory");
                    SchedulerCommonFunctions.AddJobHistory(Job, iSchedulerJobDetailsRepository);
                    Logger.LogDebug("Exiting AddJobHistory");
                    // Saved before the callback runs, so InProgress and the merged data are
                    // committed before the job sees them.
                    await iSchedulerJobDetailsRepository.SaveChangesAsync();
                    var ClassName = Job.ClassName.ToString();
                    IJob job = container.Resolve<IJob>(ClassName);
                    try
                    {
                        // JobCallBack receives the mapped row, merged JobData included.
                        response = await job.JobCallBack(SchedulerMap.mapper.Map<SchedulerJobDetails, JobModel>(Job));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Job Execution failed", ex);
                        SchedulerJobDetails FailedJob = await iSchedulerJobDetailsRepository.Get(x => x.ID == jobId).SingleOrDefaultAsync();
                        // On an exception the row becomes Error and response stays null, so no
                        // further update is attempted.
                        FailedJob.Status = (int)DBJobStatus.Error;
                        FailedJob.ModifiedDate = DateTime.UtcNow;
                        Logger.LogDebug("Entering AddJobHistory");
                        SchedulerCommonFunctions.AddJobHistory(Job, iSchedulerJobDetailsRepository);
                        Logger.LogDebug("Exiting AddJobHistory");
                        await iSchedulerJobDetailsRepository.SaveChangesAsync();
                    }
                    if (response != null)
                    {
                        //Response processing
                        bool IsDbUpdated = false;
                        int retry;
                        // Same retry scheme as ExecuteJob: MaxDBUpdateRetry + 1 attempts with a
                        // RetryDurationInmilliSecs sleep after each failure.
                        for (retry = 0; retry < MaxDBUpdateRetry + 1; retry++)
                        {
                            IsDbUpdated = await UpdateJobDetails(response, iSchedulerJobDetailsRepository);
                            if (IsDbUpdated)
                                break;
                            Thread.Sleep(RetryDurationInmilliSecs);
                        }
                        if (!IsDbUpdated)
                        {
                            Logger.LogError("could not update job with Retries. JobId: " + jobId);
                        }
                    }
                    Logger.LogDebug("Leaving ExecuteCallBack");

                }
                else
                {
                    Logger.LogError("no Job found to execute with ID " + jobId);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in ExecuteCallBack ", ex);
            }

        }

        /// <summary>
        /// To Copy def job to job eready to run
        /// </summary>
        /// <param name="JobDbObject">Complete Job.. This will also be same as parent Job in case of recuring job</param>
        /// <param name="cron">Cron is recurring jobs</param>
        /// <returns></returns>
        private SchedulerJobDetails AddSchedulerJobDetails(SchedulerJobDetails JobDbObject, string cron)
        {
            // Builds an unsaved Created copy of JobDbObject with a new ID; CronExpression,
            // JobName, HostType, ProcessingHost and ReccuringJobParentId are not set here and are
            // left to the caller.
            SchedulerJobDetails schedulerJobDetails = new SchedulerJobDetails();
            // Start Date is for immidate run , in case STart date is there , we will process this job in future , so need to take recurring start date , otherwise there wont be usg  for startdate
            //time will alwasy be UTC
            var TempStartDate = JobDbObject.StartDate != null ? (DateTime)JobDbObject.StartDate : DateTime.UtcNow;

            schedulerJobDetails.ID = Guid.NewGuid();
            // The next run is computed by GetExecutionTimeFromCron from the source's StartDate, or
            // from the current UTC time when that is null.
            schedulerJobDetails.StartDate = SchedulerCommonFunctions.GetExecutionTimeFromCron(TempStartDate, cron);
            schedulerJobDetails.Type = JobDbObject.Type;
            schedulerJobDetails.ClassName = JobDbObject.ClassName;
            schedulerJobDetails.JobData = JobDbObject.JobData; //serilized , every instance will have its own copy
            schedulerJobDetails.MoreInfo = JobDbObject.MoreInfo;
            schedulerJobDetails.CreatedBy = JobDbObject.CreatedBy;
            schedulerJobDetails.Status = (int)DBJobStatus.Created;
            schedulerJobDetails.CreatedDate = DateTime.UtcNow;
            // ModifiedBy is taken from the source's CreatedBy, not from its ModifiedBy.
            schedulerJobDetails.ModifiedBy = JobDbObject.CreatedBy;
            schedulerJobDetails.ModifiedDate = DateTime.UtcNow;
            schedulerJobDetails.Priority = JobDbObject.Priority;
            schedulerJobDetails.ScheduleType = JobDbObject.ScheduleType;
            schedulerJobDetails.FileId = JobDbObject.FileId;
            schedulerJobDetails.Comments = JobDbObject.Comments;
            schedulerJobDetails.FileStoreId = JobDbObject.FileStoreId;
            schedulerJobDetails.ProcessId = JobDbObject.ProcessId;
            schedulerJobDetails.AssignmentId = JobDbObject.AssignmentId;
            schedulerJobDetails.RunnerUserName = JobDbObject.RunnerUserName;
            schedulerJobDetails.TenantId = JobDbObject.TenantId;
            schedulerJobDetails.TeamspaceId = JobDbObject.TeamspaceId;
            schedulerJobDetails.ProductType = JobDbObject.ProductType;
            return schedulerJobDetails;
        }
        /// <summary>
        /// Updates Scheduler Job Details to database for particular process id
        /// </summary>
        /// <param name="jobStatus">updated job status</param>
        /// <param name="jobMessage">explanation for updated job status</param>
        /// <param name="ProcessId"></param>
        public async Task<bool> UpdateJobDetailsbyProcessId(DBJobStatus jobStatus, string jobMessage, Guid ProcessId)
        {
            Logger.LogDebug("Entering UpdateJobDetails");
            try
            {
                // Uses the repository injected at construction and synchronously loads every row
                // with this ProcessId that is not Completed.
                var jobDetailsList = iSchedulerJobDetailsRepository.Get(x => x.ProcessId == ProcessId && x.Status != (int)DBJobStatus.Completed).ToList();
                if (jobDetailsList != null && jobDetailsList.Count > 0)
                {
                    foreach (var schedulerJobDetails in jobDetailsList)
                    {
                        // The status is stored as a byte and the message overwrites Comments; no
                        // history entry is added on this path.
                        schedulerJobDetails.Status = (byte)jobStatus;
                        schedulerJobDetails.Comments = jobMessage;
                        // Saves after each row, so a failure part way through leaves the earlier
                        // rows already updated.
                        await iSchedulerJobDetailsRepository.SaveChangesAsync();
                    }
                    Logger.LogDebug("Leaving UpdateJobDetails");
                    // True means at least one row matched; false covers no match and any
                    // exception.
                    return true;
                }
                else
                {
                    Logger.LogError("no Job found to update status with ProcessId " + ProcessId);
                }
            }
            catch (Exception)
            {
                Logger.LogError("Error updating job with ProcessId " + ProcessId);

            }
            return false;
        }


    }
}
