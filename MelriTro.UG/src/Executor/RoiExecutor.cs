/*
 * Runs as a scheduled job that syncs a tenant's logs through IRoiService. The tenant id comes from
 * a JSON string stored under the RoiJobData key of the job data, and Guid.Parse throws if TenantId
 * is malformed. Once the sync has finished, the response reports Waiting.
 */
namespace MelriTro.UG.Executor
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using MelriTro.SharedInfra.IServices.UG;
    using MelriTro.SharedInfra.Scheduler;

    public partial class RoiExecutor : IJob
    {
        Dictionary<object, object> jobAruguments = new Dictionary<object, object>();

        ILoggerFactory loggerFactory = null;
        private readonly IRoiService roiService = null;

        public RoiExecutor(ILoggerFactory loggerFactory, IRoiService roiService)
        {
            this.loggerFactory = loggerFactory;
            this.roiService = roiService;
        }

        public async Task<JobResponse> Run(JobModel jobModel)
        {
            jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobModel.JobData["RoiJobData"].ToString());
            Guid TenantId = Guid.Parse(jobAruguments["TenantId"].ToString());
            JobResponse jobResponse = new JobResponse();

            await roiService.SyncLogsToConnect(TenantId);

            jobResponse.status = SharedInfra.Scheduler.JobStatus.Waiting;
            return jobResponse;
        }
    }
}
