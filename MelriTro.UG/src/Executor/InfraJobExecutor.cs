/*
 * Runs as a scheduled job that registers worker services for a queue subscription. Its settings
 * arrive as a JSON string under the InfraJobData key of the job data, and only the
 * WorkerRegistration action does anything. For each service id in the list, SetPermission looks up
 * the service and, when asked, grants permission on the AutoRunFile message type. It then sends a
 * TenantQueue message that names the private AutoRunFile queue on the chosen machine.
 */
namespace MelriTro.UG.Executor
{
    using System.Threading.Tasks;
    
    using Microsoft.Extensions.Logging;
    using MelriTro.QMS.QueueContracts;
    using MelriTro.SharedInfra.IServices;
    using MelriTro.SharedInfra.Scheduler;
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public partial class InfraJobExecutor : IJob
    {
        Dictionary<object, object> jobAruguments = new Dictionary<object, object>();
        ILoggerFactory loggerFactory = null;
        IInfraService infraService = null;
        private readonly IFinxQueueSender<QueueMessage> sender = null;
        public InfraJobExecutor(ILoggerFactory loggerFactory, IInfraService infraService, IFinxQueueSender<QueueMessage> sender)
        {
            this.loggerFactory = loggerFactory;
            this.infraService = infraService;
            this.sender = sender;
        }

        public async Task<JobResponse> Run(JobModel jobModel)
        {
            JobResponse jobResponse = new JobResponse();
            jobAruguments = JsonConvert.DeserializeObject<Dictionary<object, object>>(jobModel.JobData["InfraJobData"].ToString());
            // ServiceId holds Guids separated by ';', so two Guids joined by ';' give two
            // registrations; Guid.Parse throws on malformed text.
            string[] serviceId = jobAruguments["ServiceId"].ToString().Split(';');
            string action = jobAruguments["Action"].ToString();
            bool givePermissions = true;
            // Permissions are granted unless GivePermission is the text false in any letter case.
            // The key must exist, but a null value keeps the default of true.
            if (jobAruguments["GivePermission"] != null && jobAruguments["GivePermission"].ToString().ToLower().Equals("false", StringComparison.InvariantCultureIgnoreCase))
                givePermissions = false;

            string createSubscriptionOn = "";
            // A null or empty CreateSubscriptionOn falls back to this machine's name.
            if (jobAruguments["CreateSubscriptionOn"] == null || string.IsNullOrEmpty(jobAruguments["CreateSubscriptionOn"].ToString()))
            {
                createSubscriptionOn = Environment.MachineName;
            }
            else createSubscriptionOn = jobAruguments["CreateSubscriptionOn"].ToString();
            switch (action)
            {
                case "WorkerRegistration":
                    foreach (string svc in serviceId)
                        SetPermission(Guid.Parse(svc), "AutoRunFile", MessageType.TenantQueue, givePermissions, createSubscriptionOn);
                    jobResponse.JobId = jobModel.JobId;
                    jobResponse.status = JobStatus.Waiting;
                    break;
                // Any other action leaves the response with its default JobId and status.
                default:
                    break;
            }
            return jobResponse;
        }
        
        private bool SetPermission(Guid serviceId,string messageType, MessageType type,bool givePermission,string createSubscriptionOn)
        {
            bool isSuceess = false;
            // The lookup is awaited inside Task.Run, and this thread blocks on Result until it
            // finishes.
            var task = Task.Run(async () => await infraService.GetServiceDetailsById(serviceId));
            var serviceDetails = task.Result;
            // When no details come back, nothing is granted or sent for this service.
            if (serviceDetails != null && serviceDetails.Result!=null)
            {
                if(givePermission)
                infraService.SetPermission(messageType, serviceDetails.Result.ServiceAccount, serviceDetails.Result.InfraNode.NodeName);
                QueueMessage queueMessage = new QueueMessage();
                string s = $@"net.msmq://{createSubscriptionOn}/private/AutoRunFile";
                queueMessage.MessageProperties.Add("CreateSubscription", s);
                sender.Send(type, serviceDetails.Result.ServiceData1, queueMessage);
            }
            else
            {
                isSuceess = false;
            }
            return isSuceess;
        }

    }
}
