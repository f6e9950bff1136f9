/*
 * Applies scheduler job data to the logging setup: when an auditing flag is present it passes
 * "true" or "false" to FinxLoggerConfiguration.ReConfigureAuditing, otherwise it gathers path,
 * level, file size and rolling count for ReConfigureLogging. Run does this synchronously and wraps
 * a JobResponse in an already completed task. Exceptions raised while reconfiguring are logged and
 * turned into an Error response instead of being rethrown.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.Logging
{
    /// <summary>
    /// Scheduled job that rewrites nlog.config from job data to switch auditing on or off or to
    /// change file logging settings.
    /// </summary>
    public class LoggingAuditingJob : IJob
    {
        /// <summary>
        /// Set once by the constructor and used by Run for progress and error messages.
        /// </summary>
        ILogger<LoggingAuditingJob> logger = null;       

        public LoggingAuditingJob(ILogger<LoggingAuditingJob> logger)
        {
            this.logger = logger;            
        }

        public Task<JobResponse> Run(JobModel jobModel)
        {
            try
            {
                logger.LogInformation("Running LoggingAuditingJob..");
                // When EnableAuditing is present, only auditing changes; the logging keys are
                // ignored in that run.
                if (jobModel.JobData.ContainsKey("EnableAuditing"))
                {
                    // The value goes through ToString, so an int 1 gives "1" and enables auditing
                    // just as the string "1" does, while true gives "True" and disables it. A null
                    // value throws here and ends in the Error response.
                    string enableFlag = jobModel.JobData["EnableAuditing"].ToString();
                    // Only "1" enables auditing; any other value disables it.
                    string status = enableFlag == "1" ? "true" : "false";
                    FinxLoggerConfiguration.ReConfigureAuditing(status);
                    logger.LogDebug("Reconfigured Auditing .{0}", enableFlag);
                }
                else 
                {                    
                    // Each missing key becomes an empty string, which ReConfigureLogging treats as
                    // "leave unchanged".
                    string levelFlag = jobModel.JobData.ContainsKey("EnableLogging") ? jobModel.JobData["EnableLogging"].ToString() : string.Empty;
                    string logFilePath = jobModel.JobData.ContainsKey("Path") ? jobModel.JobData["Path"].ToString() : string.Empty;
                    string logFileSize = jobModel.JobData.ContainsKey("FileSize") ? jobModel.JobData["FileSize"].ToString() : string.Empty;
                    string logMaxRollingCount = jobModel.JobData.ContainsKey("MaxRollingFileCount") ? jobModel.JobData["MaxRollingFileCount"].ToString() : string.Empty;                    

                    // Argument order here (path, level, size, count) differs from the order the
                    // values are read above.
                    FinxLoggerConfiguration.ReConfigureLogging(logFilePath , levelFlag , logFileSize , logMaxRollingCount);
                    logger.LogDebug("Reconfigured Logging .{0}", levelFlag);
                }
                
                // Success echoes the caller's JobData unchanged and marks success with an empty
                // message.
                JobResponse response = new JobResponse
                {
                    JobId = jobModel.JobId,
                    status = JobStatus.Completed,
                    JobData = jobModel.JobData,
                    JobMessage = string.Empty
                };


                return Task.FromResult(response);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error while executing logging auditing job");
                // Failure keeps the same JobId and JobData and adds a fixed message key in place
                // of the exception text.
                JobResponse response = new JobResponse
                {
                    JobId = jobModel.JobId,
                    status = JobStatus.Error,
                    JobData = jobModel.JobData,
                    JobMessage = "LoggingAuditing_Job_Errored_Out"
                };
                return Task.FromResult(response);
            }
        }

        public Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            // Callbacks are not handled by this job; a caller gets this exception instead of a
            // response.
            throw new NotSupportedException();
        }
     }
}
