/*
 * Keeps records of infrastructure nodes and the services running on them, stored through the node
 * and service repositories. Registering a service creates or refreshes both records and returns a
 * signed service token. For UG and AIC services it also queues one-time permission jobs through
 * the job manager or changes service-bus subscriptions. Other methods change a service's state,
 * sub-state, heartbeat or worker flags; most first check the state of the service or its node.
 * Each service keeps its queue details as a JSON list in ServiceData2 and its message address in
 * ServiceData1. Data-model validation details are read from a cache keyed by tenant and filled
 * from the repository on a miss.
 */
using AutoMapper;
using Microsoft.AspNet.OData.Query;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MelriTro.Caching;
using MelriTro.DAL;
using MelriTro.DAL.Entities.UG;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.UG.Services
{
    /// <summary>
    /// Each public operation loads entities through the injected repositories and returns its
    /// outcome in a ServiceResponse. The update methods catch exceptions and turn them into Failed
    /// responses, each with one ErrorModel.
    /// </summary>
    public class InfraService : IInfraService
    {
        private readonly ILogger<InfraService> logger;
        /// <summary>
        /// Used together with cacheKeyGenerator by GetDataModelValidationDetails: the generator
        /// builds a per-tenant key and this cache holds the parsed validation list under that key.
        /// </summary>
        private ICacheService cacheService;
        private ICacheKeyGenerator cacheKeyGenerator;

        /// <summary>
        /// Stores each dependency in a field and builds the logger from the factory. finxSenderBus
        /// and sender are kept as two separate queue senders: the first sends journaling config
        /// commands and the second sends subscription-removal messages.
        /// </summary>
        public InfraService(
            ILoggerFactory loggerFactory,
            FinxContext finxContext,
            IInfraRepository infraRepository,
            IInfraNodeRepository infraNodeRepository,
            IInfraServiceRepository infraServiceRepository,
            ISystemConfigurationRepository systemConfigurationRepository,
            IJobManager jobManager,
            IAuthorizationService authorizationService,
            IFinxServiceBus serviceBus,
            IAuthorizationRepository authorizationRepository,
            DAL.IRepositories.ISchedulerJobDetailsRepository iSchedulerJobDetailsRepository,
            DAL.IDataModelValidationRepository iDataModelValidationRepository,
            ICacheService cacheService,
            ICacheKeyGenerator cacheKeyGenerator,
            IFinxQueueSender<QueueMessage> finxSenderBus,
            IFinxQueueSender<QueueMessage> sender,
            IAuditLog auditLogger
            )
        {
            this.loggerFactory = loggerFactory;
            this.finxContext = finxContext;
            this.logger = new Logger<InfraService>(loggerFactory);
            this.infraRepository = infraRepository;
            this.infraNodeRepository = infraNodeRepository;
            this.infraServiceRepository = infraServiceRepository;
            this.systemConfigurationRepository = systemConfigurationRepository;
            this.authorizationService = authorizationService;
            this.authorizationService = authorizationService;
            this.serviceBus = serviceBus;
            this.authorizationRepository = authorizationRepository;
            this.jobManager = jobManager;
            this.iSchedulerJobDetailsRepository = iSchedulerJobDetailsRepository;
            this.iDataModelValidationRepository = iDataModelValidationRepository;
            this.cacheService = cacheService;
            this.cacheKeyGenerator = cacheKeyGenerator;
            this.finxSender = finxSenderBus;
            this.sender = sender;
            this.AuditLogger = auditLogger;
        }

        /// <summary>
        /// Supplies the current tenant, used for cache keys and the ROI job, and the logged-in user
        /// id written into audit entries.
        /// </summary>
        readonly FinxContext finxContext = null;
        readonly ILoggerFactory loggerFactory = null;
        readonly IInfraRepository infraRepository = null;
        readonly IInfraNodeRepository infraNodeRepository = null;
        readonly IInfraServiceRepository infraServiceRepository = null;
        readonly ISystemConfigurationRepository systemConfigurationRepository = null;
        readonly IAuthorizationService authorizationService = null;
        readonly DAL.IRepositories.ISchedulerJobDetailsRepository iSchedulerJobDetailsRepository = null;
        readonly DAL.IDataModelValidationRepository iDataModelValidationRepository = null;
        readonly IFinxServiceBus serviceBus = null;
        /// <summary>
        /// Receives the one-time job models built by SchedulePermissionJob and ScheduleRoiJob; the
        /// byte passed with each job is a JobExecutionType value.
        /// </summary>
        IJobManager jobManager = null;
        readonly IAuthorizationRepository authorizationRepository = null;
        /// <summary>
        /// Sends ConfigCommand messages so that a service on another machine applies a journaling
        /// change to its own queue.
        /// </summary>
        readonly IFinxQueueSender<QueueMessage> finxSender = null;
        /// <summary>
        /// Sends the subscription-removal messages built in RemoveSubscription.
        /// </summary>
        readonly IFinxQueueSender<QueueMessage> sender = null;
        /// <summary>
        /// Methods call IsAuditEnabled before capturing old values, and call Audit only when it
        /// returns true.
        /// </summary>
        readonly IAuditLog AuditLogger = null;
        /// <summary>
        /// The InProgress status is overwritten by Success straight after the repository call
        /// returns. A caller therefore receives Success whenever this method returns normally.
        /// </summary>
        public ServiceResponse<string> GetConnectionString()
        {
            var response = new ServiceResponse<string>();
            response.ResponseStatus = ResponseStatus.InProgress;
            response.Result = this.infraRepository.GetConnectionString();
            response.ResponseStatus = ResponseStatus.Success;
            return response;
        }
        /// <summary>
        /// Finds the Queue-category configuration row whose key equals messageType and returns its
        /// ConfigValue. If no row matches, it returns an empty string. The async repository call
        /// runs through Task.Run, and reading .Result blocks until it finishes, so callers see a
        /// synchronous method.
        /// </summary>
        private string GetEndpoint(string messageType)
        {
            string endpoint = "";
            Task<SystemConfiguration> result = Task.Run<SystemConfiguration>(async () => await this.systemConfigurationRepository.GetSingle(x => x.ConfigKey == messageType.ToString() && x.Category == "Queue"));
            Task<SystemConfiguration> systemConfiguration = result;
            if (systemConfiguration.Result != null)
            {
                endpoint = systemConfiguration.Result.ConfigValue;
            }
            return endpoint;
        }

        /// <summary>
        /// Returns the ConfigValue of every Queue-category configuration row, or an empty list when
        /// the repository returns null. Like GetEndpoint, it blocks on Task.Run(...).Result.
        /// GetInfraNodeQueuesDetail uses this list as the set of queues to inspect.
        /// </summary>
        private List<string> GetAllWFEEndpoint()
        {
            List<string> endpoint = new List<string>();
            Task<ICollection<SystemConfiguration>> systemConfiguration = Task.Run<ICollection<SystemConfiguration>>(async () => await this.systemConfigurationRepository.GetAllAsync(x => x.Category == "Queue"));
            Task<ICollection<SystemConfiguration>> result = systemConfiguration;
            if (result.Result != null)
            {
                endpoint = result.Result.Select(x => x.ConfigValue).ToList();
            }
            return endpoint;
        }
        /// <summary>
        /// Builds a new node entity that starts Enabled and Running, with all three timestamps set
        /// to the current UTC time. The entity is not saved here: RegisterService adds it to the
        /// repository and saves it later.
        /// </summary>
        private static InfraNodeDetails AddNode(NodeDetails nodeDetails)
        {
            InfraNodeDetails details = new InfraNodeDetails();
            details.Id = Guid.NewGuid();
            details.State = (int)EnumInfraState.Enabled;
            details.SubState = (int)EnumInfraSubState.Running;
            details.NodeParamUpdatedOn = DateTime.UtcNow;
            details.CreatedDate = DateTime.UtcNow;
            details.ModifiedDate = DateTime.UtcNow;
            details.NodeName = nodeDetails.NodeName;
            details.IP = nodeDetails.IP;
            details.OS = nodeDetails.OS;
            return details;
        }
        /// <summary>
        /// Asks the service bus for the details of each configured Queue endpoint. It copies each
        /// entry into an InfraNodeQueuesDetail tagged with the given type and machine name. It
        /// returns these entries as a JSON array, which RegisterService stores in ServiceData2 and
        /// which GetQueuesDetail and UpdateQueueJournaling later parse.
        /// </summary>
        private string GetInfraNodeQueuesDetail(string ResourceType, string machineName)
        {
            string Details = string.Empty;
            var endpointList = GetAllWFEEndpoint();
            List<InfraNodeQueuesDetail> infraNodeQueuesDetails = new List<InfraNodeQueuesDetail>();
            // The endpoint lookup above is outside this try, so a configuration read failure
            // reaches the caller. A failure from the bus call or from serialization ends in the
            // catch below and returns an empty string.
            try
            {
                var job = serviceBus.GetQueuesDetail(endpointList);

                foreach (var item in job)
                {
                    InfraNodeQueuesDetail infraNodeQueues = new InfraNodeQueuesDetail()
                    {
                        QueueName = item.QueueName,

                        AccessMode = item.AccessMode,

                        Authenticate = item.Authenticate,

                        CanRead = item.CanRead,

                        CanWrite = item.CanWrite,

                        Transactional = item.Transactional,

                        UseJournalQueue = item.UseJournalQueue,
                        InfraType = ResourceType,
                        MachineName = machineName
                    };
                    infraNodeQueuesDetails.Add(infraNodeQueues);
                }
                // With no queue entries, Details stays empty instead of becoming "[]".
                // RegisterService's IsNullOrWhiteSpace check then treats the value as missing on
                // the next registration as well.
                if (infraNodeQueuesDetails != null && infraNodeQueuesDetails.Count > 0)
                    Details = JsonConvert.SerializeObject(infraNodeQueuesDetails);
                
            }
            catch (Exception)
            {
            }
            return Details;
        }
        /// <summary>
        /// Builds a new service entity for the given node: Enabled and Running, with ping, uptime
        /// and audit timestamps set to now, and with worker capability and the master flag both
        /// off. The caller adds it to the repository after this method returns.
        /// </summary>
        private InfraServiceDetails AddServiceDetails(InfraServicePostModel serviceDetail, Guid nodeId)
        {
            InfraServiceDetails serviceDetails = new InfraServiceDetails();
            serviceDetails.Id = Guid.NewGuid();
            serviceDetails.NodeId = nodeId;
            serviceDetails.State = (int)EnumInfraState.Enabled;
            serviceDetails.SubState = (int)EnumInfraSubState.Running;
            serviceDetails.LastPingReceivedDateTime = DateTime.UtcNow;
            serviceDetails.LastUpTime = DateTime.UtcNow;
            serviceDetails.CreatedDate = DateTime.UtcNow;
            serviceDetails.ModifiedDate = DateTime.UtcNow;
            serviceDetails.ServiceName = serviceDetail.ServiceName;
            serviceDetails.ServiceData1 = serviceDetail.ServiceData1;
            serviceDetails.ServiceData2 = serviceDetail.ServiceData2;
            serviceDetails.ServiceAccount = serviceDetail.ServiceAccount;
            serviceDetails.Version = serviceDetail.Version;
            serviceDetails.ResourceType = serviceDetail.ResourceType;
            serviceDetails.WorkerCapability = false;
            serviceDetails.IsMaster = false;
            // For UG services it records the IIS version of the host process. The service becomes
            // master only if no UG service row exists yet. The count cannot include this entity
            // because it has not been added or saved, so the first UG service registered becomes
            // master.
            if (serviceDetail.ResourceType == (int)EnumInfraType.UG)
            {
                serviceDetails.IISVersion = System.Web.HttpRuntime.IISVersion.ToString();
                // Result here is the IQueryable inside the ServiceResponse, not a task result;
                // ToList runs the query.
                var services = GetAll(x => x.ResourceType == (int)EnumInfraType.UG).Result.ToList();

                if (services == null || !(services.Count > 0)) serviceDetails.IsMaster = true;
            }
            return serviceDetails;
        }
        /// <summary>
        /// Parses the queue list stored as JSON in ServiceData2 and sets InfraType and MachineName
        /// on each entry from the service name and its node's name, replacing the stored values. It
        /// returns NoContent when the service is missing, when ServiceData2 is blank, or when
        /// parsing or stamping throws; in the last case the stack trace is logged.
        /// </summary>
        public async Task<ServiceResponse<List<InfraNodeQueuesDetail>>> GetQueuesDetail(Guid ServiceID)
        {
            ServiceResponse<List<InfraNodeQueuesDetail>> response = new ServiceResponse<List<InfraNodeQueuesDetail>>();
            InfraServiceDetails service = await this.infraServiceRepository.GetService(ServiceID.ToString());
            response.ResponseStatus = ResponseStatus.NoContent;
            if (service != null && !string.IsNullOrWhiteSpace(service.ServiceData2))
            {
                try
                {
                    List<InfraNodeQueuesDetail> infraNodeQueuesDetail = JsonConvert.DeserializeObject<List<InfraNodeQueuesDetail>>(service.ServiceData2.ToString());
                    infraNodeQueuesDetail.ForEach((x) =>
                    {
                        x.InfraType = service.ServiceName;
                        x.MachineName = service.InfraNode.NodeName;

                    });
                    response.Result = infraNodeQueuesDetail;
                    response.ResponseStatus = ResponseStatus.Success;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex.StackTrace);
                }
            }
            logger.LogDebug("Infra Service layer GetQueueDetails method completed");
            return response;
        }
        /// <summary>
        /// Sets UseJournalQueue on the named queue inside the JSON stored in ServiceData2, saves
        /// the rewritten JSON, and then applies the change to the real queue. If QueueName matches
        /// no entry, the JSON is still saved unchanged and the queue command still runs. The save
        /// happens before the bus step, so a failure in that step leaves the stored flag changed
        /// while the response stays Failed.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateQueueJournaling(Guid ServiceID, string MachineName, string QueueName, bool UseJournalQueue)
        {
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            System.Linq.Expressions.Expression<Func<InfraServiceDetails, bool>> condition = x => x.Id == ServiceID;
            response.ResponseStatus = ResponseStatus.Failed;
            InfraServiceDetails service = await this.infraServiceRepository.GetService(ServiceID.ToString());
            if (service != null && !string.IsNullOrWhiteSpace(service.ServiceData2))
            {
                try
                {
                    List<InfraNodeQueuesDetail> infraNodeQueuesDetail = JsonConvert.DeserializeObject<List<InfraNodeQueuesDetail>>(service.ServiceData2.ToString());
                    var queueDetail = infraNodeQueuesDetail.Where(x => x.QueueName == QueueName).FirstOrDefault();
                    if (queueDetail != null)
                    {
                        queueDetail.UseJournalQueue = UseJournalQueue;
                    }
                    // The whole list is serialized again, so the other queues' entries are written
                    // back as they were read.
                    service.ServiceData2 = JsonConvert.SerializeObject(infraNodeQueuesDetail);
                    infraServiceRepository.Update(service);
                    infraServiceRepository.SaveChanges();
                    // An empty MachineName counts as local. String.Equals is ordinal and
                    // case-sensitive, so "WEB01" and "web01" are treated as different machines and
                    // the remote path is taken.
                    if (string.IsNullOrWhiteSpace(MachineName) || Environment.MachineName.Equals(MachineName))
                    {
                        serviceBus.UpdateQueueJournaling(QueueName, UseJournalQueue);
                    }else
                    {
                        // The remote service receives a ConfigCommand with UpdateJournaling and
                        // QueueName properties, sent to the address held in that service's
                        // ServiceData1.
                        var qmsg = new QueueMessage();
                        qmsg.MessageProperties.Add("UpdateJournaling", UseJournalQueue);
                        qmsg.MessageProperties.Add("QueueName", QueueName);
                        finxSender.Send(MessageType.ConfigCommand, service.ServiceData1, qmsg);

                    }
                    response.Result = true;
                    response.ResponseStatus = ResponseStatus.Success;
                }
                catch (Exception ex)
                {
                    logger.LogError(ex.StackTrace);
                }
            }
            logger.LogDebug("Infra Service layer GetQueueDetails method completed");
            return response;
        }
        /// <summary>
        /// Projects the matching service rows into GetInfraServicedetails and copies the node's
        /// name, IP and OS into each item. A null condition matches every row. The query is
        /// returned without running, as an IQueryable; it runs when the caller enumerates it, for
        /// example through .Result.ToList(), and the caller can filter it further first.
        /// </summary>
        public ServiceResponse<IQueryable<GetInfraServicedetails>> GetAll(System.Linq.Expressions.Expression<Func<InfraServiceDetails, bool>> condition = null)
        {
            var response = new ServiceResponse<IQueryable<GetInfraServicedetails>>();
            if (condition == null)
            {
                condition = x => true;
            }
            var responseModel = infraServiceRepository.Get(condition).Include(p => p.InfraNode).Select(x => new GetInfraServicedetails
            {
                ServiceName = x.ServiceName, ServiceId = x.Id,
                NodeId = x.NodeId, State = (EnumInfraState)x.State, SubState = (EnumInfraSubState)x.SubState,
                LastUpTime = x.LastUpTime, LastPingReceivedDateTime = x.LastPingReceivedDateTime, ServiceData1 = x.ServiceData1, ServiceData2 = x.ServiceData2,
                ServiceAccount = x.ServiceAccount, Version = x.Version, ResourceType = x.ResourceType, WorkerCapability = x.WorkerCapability,IsMaster = x.IsMaster,
                IISVersion = x.IISVersion, NodeName= x.InfraNode.NodeName, IP = x.InfraNode.IP , OS = x.InfraNode.OS
            }).AsQueryable();

            response.Result = responseModel;
            response.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("User Service layer Get Method completed");
            return response;
        }
        /// <summary>
        /// Registers a service on a node, or refreshes an existing registration, and returns the
        /// handshake data the service uses to authenticate. The node is looked up by name and
        /// created if it is missing. The service is looked up by name within that node and is then
        /// updated or created. Any exception becomes a Failed response whose ErrorCode is the
        /// exception's Source.
        /// </summary>
        public async Task<ServiceResponse<HandhakeAuthModel>> RegisterService(InfraServicePostModel serviceDetails)
        {
            ServiceResponse<HandhakeAuthModel> serviceResponse = new ServiceResponse<HandhakeAuthModel>();
            bool serviceAlreadyRegistered = false;
            bool workerServiceEnabled = false;
            try
            {
                var node = await infraNodeRepository.CheckNode(serviceDetails.NodeDetails.NodeName);
                // A UG registration that sends no ServiceData2 gets its queue details collected
                // here. The service name is passed as the type argument, which matches
                // GetQueuesDetail, where InfraType is also filled from ServiceName.
                if (string.IsNullOrWhiteSpace(serviceDetails.ServiceData2) && serviceDetails.ResourceType == (int)EnumInfraType.UG)
                       serviceDetails.ServiceData2 = GetInfraNodeQueuesDetail(serviceDetails.ServiceName, serviceDetails.NodeDetails.NodeName);
                InfraNodeDetails nodeEntity;
                if (node == null)
                {
                    nodeEntity = AddNode(serviceDetails.NodeDetails);
                    node = nodeEntity;
                    infraNodeRepository.Add(nodeEntity);
                }
                else
                {
                    nodeEntity = node;
                    infraNodeRepository.Update(nodeEntity);
                }
                // For a new node, the id comes from AddNode, so this lookup finds no service and a
                // new service is created below.
                var service = await infraServiceRepository.CheckService(serviceDetails.ServiceName, nodeEntity.Id.ToString());
                // AddNode starts every new node Enabled, so only an existing node whose State is
                // not Enabled can be refused with Node_Is_Disabled.
                if (node.State == (int)EnumInfraState.Enabled)
                {
                    if (service != null)
                    {
                        serviceAlreadyRegistered = true;
                        service.ServiceName = serviceDetails.ServiceName;
                        service.ServiceData1 = serviceDetails.ServiceData1;
                        service.ServiceData2 = serviceDetails.ServiceData2;
                        service.ServiceAccount = serviceDetails.ServiceAccount;
                        service.Version = serviceDetails.Version;
                        service.ResourceType = serviceDetails.ResourceType;
                        // Re-registering a UG service always sets it back to Enabled. An AIC
                        // service keeps its stored state; if that state is Enabled,
                        // workerServiceEnabled is set, which later asks the caller to subscribe.
                        if (service.ResourceType == (int)EnumInfraType.UG)
                            service.State = (int)EnumInfraState.Enabled;
                        else if (service.ResourceType == (int)EnumInfraType.AIC)
                        {
                            if(service.State == (int)EnumInfraState.Enabled)
                            {
                                workerServiceEnabled = true;
                            }
                        }
                        service.SubState = (int)EnumInfraSubState.Running;
                        infraServiceRepository.Update(service);
                    }
                    else
                    {
                        service = AddServiceDetails(serviceDetails, nodeEntity.Id);
                        infraServiceRepository.Add(service);
                    }
                    // Node changes are saved first, so a new node row exists before the service
                    // row whose NodeId refers to it.
                    infraNodeRepository.SaveChanges();
                    infraServiceRepository.SaveChanges();
                    // The token expires 300 days from now, given as DateTime ticks in a string:
                    // 300 days × 864,000,000,000 ticks per day = 259,200,000,000,000 ticks added
                    // to the current UTC ticks.
                    DateTime dateTime = DateTime.UtcNow;
                    dateTime = dateTime.AddDays(300);
                    var ExpiryTicks = dateTime.Ticks.ToString();
                    // The same identifier object goes into token creation and supplies
                    // PublickKeyId and PublicXmlIdentifier, so the token and the response refer to
                    // one identifier.
                    var Identifier = authorizationRepository.GetRandomIdentifier();
                    HandhakeAuthModel handshakeAuth = new HandhakeAuthModel();
                    handshakeAuth.Token = authorizationService.GetServiceToken(service.Id, service.ServiceName, node.NodeName, service.ServiceName, ExpiryTicks, Identifier);
                    handshakeAuth.ServiceId = service.Id;
                    handshakeAuth.ExpiryTicks = ExpiryTicks;
                    handshakeAuth.PublickKeyId = Identifier.Id.ToString();
                    handshakeAuth.PublicXmlIdentifier = Identifier.PublicXmlIdentifier;
                    // True only when an existing AIC service that is still Enabled registers
                    // again. workerServiceEnabled is set only in the AIC branch, so UG services
                    // always get false.
                    handshakeAuth.Subscribe = serviceAlreadyRegistered && workerServiceEnabled;
                    // At this point serviceDetails.ResourceType and service.ResourceType both hold
                    // the posted type, so the two checks test the same value. An AIC service gets
                    // a dedicated WorkerRegistration job that grants permission for that service
                    // only.
                    if (serviceDetails.ResourceType == (int)EnumInfraType.AIC)
                    {
                        SchedulePermissionJob(new List<Guid>() { service.Id }, "WorkerRegistration", JobExecutionType.Dedicated,"" ,true);
                    }
                    else if (service.ResourceType == (int)EnumInfraType.UG)
                    {
                        if (serviceAlreadyRegistered)
                        {
                            // A UG service that registers again with worker capability gets the
                            // AddScheduleCommand subscription created again on every UG node name.
                            // This is the reverse of the removal done in
                            // UpdateWFEWorkerCapability.
                            if (service.WorkerCapability)
                            {
                                var det =GetAll(x => x.ResourceType == (int)EnumInfraType.UG).Result.ToList();
                                List<string> nodes = new List<string>();
                                nodes.AddRange(det.Select(x => x.NodeName).ToList());
                                serviceBus.CreateSubscription(MessageType.AddScheduleCommand, nodes);
                            }
                        }
                        else
                        {
                            // The list includes the service just saved, so a first UG service,
                            // which is master, names its own node. Example: A is AIC on N1, B is
                            // the UG master on N2, and new C is UG on N3. Then serviceIds is [A],
                            // A's account gets AutoRunFile permission, and one non-dedicated job
                            // runs on N2 to create a subscription on N3.
                            var det = GetAll().Result.ToList();
                            List<Guid> serviceIds = new List<Guid>();
                            string masternode = serviceDetails.NodeDetails.NodeName;
                            foreach (var d in det)
                            {
                                // If more than one service has IsMaster set, the last one in the
                                // list decides the host. If none has it, the job host is the node
                                // being registered.
                                if (d.IsMaster) masternode = d.NodeName;
                                if (d.ResourceType == (int)EnumInfraType.AIC || d.WorkerCapability )
                                {
                                    serviceIds.Add(d.ServiceId);
                                    SetPermission("AutoRunFile", d.ServiceAccount, d.NodeName);
                                }
                            }
                            if(serviceIds.Count > 0)
                            {
                                SchedulePermissionJob(serviceIds, "WorkerRegistration", JobExecutionType.NonDedicated,masternode, false, serviceDetails.NodeDetails.NodeName);
                            }
                        }
                    }
                    serviceResponse.Result = handshakeAuth;
                    serviceResponse.ResponseStatus = ResponseStatus.Success;

                }
                else
                {
                    serviceResponse.AddError("Node_Is_Disabled", "Node is disabled  hence service cannot be registerd at the moment.");
                    serviceResponse.ResponseStatus = ResponseStatus.Failed;
                }

            }
            catch (Exception ex)
            {
                // Any exception above, including failures while scheduling or changing
                // subscriptions after the saves, ends here. Rows that were already saved stay
                // saved while the response reports Failed.
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.Errors = new List<ErrorModel> { new ErrorModel() { ErrorCode = ex.Source, Message = ex.Message } };
            }
            return serviceResponse;
        }

        /// <summary>
        /// Queues a one-time RoiSyncJob for the current tenant. TenantId.Value throws when there is
        /// no tenant, and this returns false in that case. The tenant and action values go to the
        /// executor under RoiJobData.
        /// </summary>
        private bool ScheduleRoiJob()
        {
            bool isCreated = false;
            try
            {
                Dictionary<object, object> jobTypeProperties = new Dictionary<object, object>();

                Dictionary<object, object> jobData = new Dictionary<object, object>();
                jobTypeProperties.Add("Action", "RoiJob");

                jobTypeProperties.Add("TenantId", finxContext.TenantId.Value);
                jobData.Add("RoiJobData", jobTypeProperties);
                Guid id = Guid.NewGuid();
                JobModel jobModel = new JobModel
                {
                    JobData = jobData,
                    MoreInfo = null,
                    StartDate = DateTime.UtcNow,
                    JobId = id,
                    Type = "SystemJob",
                    JobName = "RoiSyncJob",
                    ClassName = "RoiExecutor",
                    ScheduleType = SchedulerJobType.OneTimeJob
                };
                // A failure in AddJob is also caught and leaves isCreated false.
                var enqueueJob = jobManager.AddJob(jobModel, true, (byte)JobExecutionType.Dedicated);
                isCreated = true;
            }
            catch
            { }
            return isCreated;
        }
        /// <summary>
        /// Packs the action, the service ids, the GivePermission flag and the node to subscribe on
        /// into InfraJobData, and queues a one-time InfraPermissionJob that InfraJobExecuter runs.
        /// host becomes ProcessingHost; callers pass an empty string for dedicated jobs and the
        /// master node for the non-dedicated one. It returns false instead of throwing if building
        /// or queuing fails; every caller in this class ignores the result.
        /// </summary>
        private bool SchedulePermissionJob(List<Guid> serviceIds,string Action, JobExecutionType jobType,string host = "",bool GivePermission = true,string CreateSubscriptionOn = "")
        {
            bool isCreated = false;
            try
            {

                // Each Guid is written in its standard hyphenated form and joined with semicolons,
                // so two ids give "id1;id2".
                string serviceId = string.Join(";", serviceIds);
                Dictionary<object, object> jobData = new Dictionary<object, object>();

                Dictionary<object, object> jobTypeProperties = new Dictionary<object, object>();
                jobTypeProperties.Add("Action", Action);

                jobTypeProperties.Add("ServiceId", serviceId);
                jobTypeProperties.Add("GivePermission", GivePermission);
                jobTypeProperties.Add("CreateSubscriptionOn", CreateSubscriptionOn);
                jobData.Add("InfraJobData", jobTypeProperties);
                Guid id = Guid.NewGuid();
                JobModel jobModel = new JobModel
                {
                    JobData = jobData,
                    MoreInfo = null,
                    StartDate = DateTime.UtcNow,
                    JobId = id,
                    Type = "InfraJob",
                    JobName = "InfraPermissionJob",
                    ClassName = "InfraJobExecuter",
                    ProcessingHost = host,
                    ScheduleType = SchedulerJobType.OneTimeJob


                };
                var enqueueJob = jobManager.AddJob(jobModel, true,(byte)jobType);
                isCreated = true;
            }
            catch
            { }
            return isCreated;
        }
        /// <summary>
        /// Deletes a service only when it is Enabled. A missing service or a disabled one gives a
        /// Failed response. The delete is saved before success is reported.
        /// </summary>
        public async Task<ServiceResponse<bool>> UnRegisterService(Guid serviceId)
        {
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            try
            {
                var service = await infraServiceRepository.GetService(serviceId.ToString());
                if (service == null)
                {
                    // This and the other FinxExceptions are caught below, so both refusals reach
                    // the caller as a Failed response carrying this message, not as exceptions.
                    throw new FinxException("does_not_exists", "Service does not exists, cannot unregister");
                }
                if (service.State == (int)EnumInfraState.Enabled)
                {
                    infraServiceRepository.Delete(service);
                    await infraServiceRepository.SaveChangesAsync();
                }
                else
                {
                    throw new FinxException("cannot_unregister", "Service is disabled, cannot unregister");

                }
                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.Errors = new List<ErrorModel> { new ErrorModel() { ErrorCode = ex.Source, Message = ex.Message } };
            }
            return serviceResponse;
        }
        /// <summary>
        /// Sets the service's State and Note from the request, but only while the service's node is
        /// Enabled. The service's own state is not checked, so this method can enable a disabled
        /// service. UpdateNode controls the node state that this check reads.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateServiceState(Guid serviceId, InfraServiceStatusPutModel serviceDetails)
        {
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            try
            {
                var service = await infraServiceRepository.GetService(serviceId.ToString());
                if (service == null)
                {
                    throw new FinxException("does_not_exists", "Service does not exists, cannot update status");
                }

                if (service.InfraNode.State == (int)EnumInfraState.Enabled)
                {
                    service.State = (int)serviceDetails.State;
                    service.Note = serviceDetails.Note;
                    await infraServiceRepository.SaveChangesAsync();
                }
                else
                {
                    throw new FinxException("cannot_update", "Service is disabled, cannot update status");

                }
                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.Errors = new List<ErrorModel> { new ErrorModel() { ErrorCode = ex.Source, Message = ex.Message } };
            }
            return serviceResponse;
        }
        /// <summary>
        /// Same flow as UpdateServiceState, but it sets SubState. On failure it also sets Result to
        /// false explicitly.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateServiceSubState(Guid serviceId, InfraServiceSubStatusPutModel serviceDetails)
        {
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            try
            {
                var service = await infraServiceRepository.GetService(serviceId.ToString());
                if (service == null)
                {
                    throw new FinxException("does_not_exists", "Service does not exists, cannot update status");
                }
                if (service.InfraNode.State == (int)EnumInfraState.Enabled)
                {
                    service.SubState = (int)serviceDetails.SubState;
                    service.Note = serviceDetails.Note;
                    await infraServiceRepository.SaveChangesAsync();
                }
                else
                {
                    throw new FinxException("cannot_update_service", "The node is disabled, hence cannot update the status of service");

                }
                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            catch (Exception ex)
            {
                serviceResponse.Result = false;
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.Errors = new List<ErrorModel> { new ErrorModel() { ErrorCode = ex.Source, Message = ex.Message } };
            }
            return serviceResponse;
        }
        /// <summary>
        /// Records a heartbeat. It copies the LastPingReceivedDateTime reported by the service and
        /// stamps the node's NodeParamUpdatedOn with the server's current UTC time. The node and
        /// the service must both be Enabled; otherwise the response is Failed. Node changes are
        /// saved before service changes.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateServiceHealth(Guid serviceId, InfraServiceHealthPutModel serviceDetails)
        {
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            try
            {
                var service = await infraServiceRepository.GetService(serviceId.ToString());
                if (service == null)
                {
                    throw new FinxException("does_not_exists", "Service does not exists, cannot update status");
                }
                string oldValues = string.Empty;
                if (AuditLogger.IsAuditEnabled())
                    oldValues = service.State.ToString();
                if (service.InfraNode.State == (int)EnumInfraState.Enabled && service.State == (int)EnumInfraState.Enabled)
                {
                    service.LastPingReceivedDateTime = serviceDetails.LastPingReceivedDateTime;
                    service.InfraNode.NodeParamUpdatedOn = DateTime.UtcNow;
                    await infraNodeRepository.SaveChangesAsync();
                    await infraServiceRepository.SaveChangesAsync();
                }
                else
                {
                    throw new FinxException("cannot_unregister", "Service is disabled, cannot update status");
                }
                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.Errors = new List<ErrorModel> { new ErrorModel() { ErrorCode = ex.Source, Message = ex.Message } };
            }
            return serviceResponse;
        }
        /// <summary>
        /// Finds a node by name and sets its State. When auditing is on, the old and new states are
        /// audited as strings of their stored integers. The new state decides whether
        /// RegisterService, UpdateServiceState, UpdateServiceSubState and UpdateServiceHealth
        /// accept calls for that node's services.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateNode(InfraNodePutModel nodeDetails)
        {
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            try
            {
                var node = await infraNodeRepository.CheckNode(nodeDetails.NodeName);
                if (node == null)
                {
                    throw new FinxException("does_not_exists", "Node does not exists, cannot update");
                }
                string oldValues = string.Empty;
                if (AuditLogger.IsAuditEnabled())
                    oldValues = node.State.ToString();
                node.State = (int)nodeDetails.State;
                infraNodeRepository.SaveChanges();
                if (AuditLogger.IsAuditEnabled())
                {
                    string newValues = node.State.ToString(); 
                    AuditLogger.Audit(this.finxContext.LoggedInUserId, EnumResourceType.UGNode, node.Id, oldValues, newValues, "Node State has been modified", EnumActivity.Update);
                }
                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.Errors = new List<ErrorModel> { new ErrorModel() { ErrorCode = ex.Source, Message = ex.Message } };
            }
            return serviceResponse;
        }
        /// <summary>
        /// Returns the service entity as loaded, or NotFound with no result. RemoveSubscription
        /// uses this method to read each service's ServiceData1 address.
        /// </summary>
        public async Task<ServiceResponse<InfraServiceDetails>> GetServiceDetailsById(Guid serviceId)
        {
            ServiceResponse<InfraServiceDetails> serviceResponse = new ServiceResponse<InfraServiceDetails>();
            var service = await this.infraServiceRepository.GetService(serviceId.ToString());
            if (service == null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
            }
            else
            {
                serviceResponse.Result = service;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            return serviceResponse;

        }
        /// <summary>
        /// Returns the Enabled UG services as GetInfraServicedetails, together with the ConfigValue
        /// of the Queue configuration row keyed Autorunfile. The endpoint is empty when that row is
        /// missing. The configuration read blocks through Task.Run(...).Result, as in GetEndpoint.
        /// </summary>
        public async Task<ServiceResponse<GetNodeDetilsWithEndpoint>> GetNodesWithEndpoints()
        {
            var response = new ServiceResponse<GetNodeDetilsWithEndpoint>();
            var getNodeDetilsWithEndpoint = new GetNodeDetilsWithEndpoint();
            getNodeDetilsWithEndpoint.Nodes =  GetAll(x => x.ResourceType == (int)EnumInfraType.UG && x.State == (int)EnumInfraState.Enabled).Result.ToList();
            var nodes  = await this.infraServiceRepository.GetAllAsync(x => x.ResourceType == (int)EnumInfraType.UG);
            string endpoint = "";
            Task<SystemConfiguration> result = Task.Run<SystemConfiguration>(async () => await this.systemConfigurationRepository.GetSingle(x => x.ConfigKey == "Autorunfile" && x.Category == "Queue"));
            Task<SystemConfiguration> systemConfiguration = result;
            if (systemConfiguration.Result != null)
            {
                endpoint = systemConfiguration.Result.ConfigValue;
            }
            getNodeDetilsWithEndpoint.Endpoint = endpoint;
            response.ResponseStatus = ResponseStatus.Success;
            response.Result = getNodeDetilsWithEndpoint;
            return response;
        }
        /// <summary>
        /// Turns a service's worker capability on or off and records a Note. Turning it on queues a
        /// dedicated WorkerRegistration job for this service. Turning it off removes the
        /// AddScheduleCommand subscription on every UG node directly through the local service bus.
        /// The flag is saved after the job or bus call, and the change is audited when auditing is
        /// on.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateWFEWorkerCapability(Guid serviceId, bool workerCapability)
        {
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            try
            {
                var service = await infraServiceRepository.GetService(serviceId.ToString());
                if (service == null)
                {
                    throw new FinxException("does_not_exists", "Service does not exists, cannot update WorkerCapability");
                }
                string oldValues = string.Empty;
                if (AuditLogger.IsAuditEnabled())
                    oldValues = service.WorkerCapability.ToString();
                service.WorkerCapability = workerCapability;
                if(workerCapability)
                {
                    service.Note = "Worker Capability Enabled";
                    SchedulePermissionJob(new List<Guid>() { service.Id }, "WorkerRegistration", JobExecutionType.Dedicated,"", true);
                }
                else
                {
                    service.Note = "Worker Capability Disabled";

                    var det = GetAll(x => x.ResourceType == (int)EnumInfraType.UG).Result.ToList();
                    List<string> nodes = new List<string>();
                    nodes.AddRange(det.Select(x => x.NodeName).ToList());
                    serviceBus.RemoveSubscription(MessageType.AddScheduleCommand.ToString(), nodes);
                }
                await infraServiceRepository.SaveChangesAsync();
                if (AuditLogger.IsAuditEnabled())
                {
                    string newValues = service.WorkerCapability.ToString();
                    AuditLogger.Audit(this.finxContext.LoggedInUserId, EnumResourceType.UGNode, service.Id, oldValues, newValues, "Worker Capability has been modified", EnumActivity.Update);
                }
                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.Errors = new List<ErrorModel> { new ErrorModel() { ErrorCode = ex.Source, Message = ex.Message } };
            }
            return serviceResponse;
        }
        /// <summary>
        /// Enables or disables a worker through its State. Enabling queues a dedicated
        /// WorkerRegistration job, as enabling worker capability does. RegisterService keeps an AIC
        /// service's stored state, so a worker disabled here stays disabled after it registers
        /// again.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateWorkerState(Guid serviceId, bool workerState)
        {
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            try
            {
                var service = await infraServiceRepository.GetService(serviceId.ToString());
                if (service == null)
                {
                    throw new FinxException("does_not_exists", "Service does not exists, cannot update WorkerCapability");
                }
                string oldValues = string.Empty;
                if (AuditLogger.IsAuditEnabled())
                    oldValues = service.State.ToString();
                if (workerState)
                {
                   
                    service.Note = "Worker State Enabled";
                    service.State = (int)EnumInfraState.Enabled;
                    SchedulePermissionJob(new List<Guid>() { service.Id }, "WorkerRegistration", JobExecutionType.Dedicated, "",true);
                }
                else
                {
                    // The UG node names are collected before State changes. Disabling does not
                    // call the local bus. It sends an EvictReplayData message to the service's own
                    // ServiceData1 address, asking it to remove the AddScheduleCommand
                    // subscription on those nodes.
                    var det = GetAll(x => x.ResourceType == (int)EnumInfraType.UG).Result.ToList();
                    List<string> nodes = new List<string>();
                    nodes.AddRange(det.Select(x => x.NodeName).ToList());
                    service.Note = "Worker State Disabled";
                    service.State = (int)EnumInfraState.Disabled;
                    RemoveSubscription(new List<Guid> { service.Id },MessageType.EvictReplayData, MessageType.AddScheduleCommand.ToString(), nodes);
                }
                await infraServiceRepository.SaveChangesAsync();
                if (AuditLogger.IsAuditEnabled())
                {
                    string newValues = service.State.ToString();
                    AuditLogger.Audit(this.finxContext.LoggedInUserId, EnumResourceType.UGNode, service.Id, oldValues, newValues, "Worker State has been modified", EnumActivity.Update);
                }
                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.Errors = new List<ErrorModel> { new ErrorModel() { ErrorCode = ex.Source, Message = ex.Message } };
            }
            return serviceResponse;
        }
        /// <summary>
        /// Grants the account permission for the given message type on the service bus. Account
        /// names that start with NT AUTHORITY are replaced by the Windows machine account, which is
        /// the machine name plus "$". For example, NT AUTHORITY\NETWORK SERVICE on node WEB01
        /// becomes WEB01$. ResponseStatus is left at its default value.
        /// </summary>
        public ServiceResponse<bool> SetPermission(string messageType, string userName, string machineName)
        {
            var response = new ServiceResponse<bool>();
            if(userName.StartsWith("NT AUTHORITY"))
            {
                userName = machineName+"$";
            }
           response.Result = serviceBus.SetPermission( messageType,  userName);
            return response;
        }
        /// <summary>
        /// Opens a connection with the repository's connection string and reports the server's
        /// DataSource as SQLType, together with ServerVersion and the database name. NodeId is a
        /// new GUID on every call, not a stored id, and Authentication is a fixed label. A failure
        /// to connect returns Failed with the exception message.
        /// </summary>
        public ServiceResponse<GetSQLServerDetails> GetSQLServerDetails()
        {
            var serviceResponse = new ServiceResponse<GetSQLServerDetails>();
            try
            {
                var connectionString = infraRepository.GetConnectionString();
                var getSQLServerDetails = new GetSQLServerDetails();
                var con = new SqlConnection(connectionString);
                con.Open();
                getSQLServerDetails.SQLType = con.DataSource;
                getSQLServerDetails.SQLVersion = con.ServerVersion;
                getSQLServerDetails.DatabaseName = con.Database;
                getSQLServerDetails.NodeId = Guid.NewGuid();
                getSQLServerDetails.Authentication = "SQL Server";
                serviceResponse.Result = getSQLServerDetails;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
                con.Close();
                return serviceResponse;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.Errors = new List<ErrorModel> { new ErrorModel() { ErrorCode = ex.Source, Message = ex.Message } };
            }

            return serviceResponse;
        }
        /// <summary>
        /// Returns, for each API, the model details stored as JSON in the validation repository. A
        /// cache hit with a non-null list skips the repository. On a miss, rows with a null Value
        /// are skipped, each remaining Value is parsed, and the list is written to the cache. An
        /// empty list is cached too, so later calls return it without going to the repository.
        /// </summary>
        public async Task<ServiceResponse<List<ControllerDetails>>> GetDataModelValidationDetails()
        {
            var list = new List<ControllerDetails>();
            var response = new ServiceResponse<List<ControllerDetails>>();

            logger.LogInformation("Calling cacheKeyGenerator for generating cache keys");
            // The key is built from the tenant, so each tenant has its own cached list.
            var cacheKey = this.cacheKeyGenerator.GenerateKey(this.finxContext.TenantId.ToString(), String.Empty, String.Empty, CacheEntity.DataValidatorKey);

            logger.LogDebug("Get value from cache for key {0}", cacheKey);
            var isExists = this.cacheService.GetValue(cacheKey, out List<ControllerDetails> output);

            if (isExists && output != null)
            {
                response.Result = output;
            }
            else
            {
                var result = (await this.iDataModelValidationRepository.GetAllAsync(x => x.Value != null)).ToList();
                foreach (var cont in result)
                {
                    var item = new ControllerDetails();
                    item.controllerName = cont.ApiName;
                    var mapper = JsonConvert.DeserializeObject<List<ModelDetails>>(cont.Value);
                    item.ModelDetails = mapper;
                    list.Add(item);
                }

                this.cacheService.AddOrUpdate(cacheKey, list);
                response.Result = list;
            }

            response.ResponseStatus = ResponseStatus.Success;

            return response;
        }

        /// <summary>
        /// For each id, loads the service and sends a message of the given type to its ServiceData1
        /// address. The message carries the queue to unsubscribe from and the target hosts joined
        /// with ';'; nodes N1 and N2 give "N1;N2". The return value reflects only the last id:
        /// false if that service was missing, even when earlier ones were sent. An empty id list
        /// also returns false.
        /// </summary>
        private bool RemoveSubscription(List<Guid> serviceIds,MessageType type, string queueName,List<string> removeSubscriptionOn)
        {
            string availableMachines = string.Join(";", removeSubscriptionOn);
            bool job = false;
            QueueMessage qmsgAdd;
            foreach (var serviceId in serviceIds)
            {
                // GetServiceDetailsById is async, so it runs through Task.Run and .Result blocks
                // the caller until the service is loaded.
                var service = Task.Run(async () => await this.GetServiceDetailsById(serviceId)).Result;
                if (service != null && service.Result != null)
                {
                    qmsgAdd = new QueueMessage();
                    qmsgAdd.MessageProperties.Add("RemoveSubscription", queueName);
                    qmsgAdd.MessageProperties.Add("RemoveOnHosts", availableMachines);
                    sender.Send(type, service.Result.ServiceData1, qmsgAdd);
                    job = true;
                }
                else
                {
                    job = false;
                }
            }
            return job;
        }

    }
}
