/*
 * Declares the contract for registering and unregistering hosted services, reporting their state,
 * sub-state and health, and updating nodes. It also covers reading service, queue, SQL Server,
 * endpoint and controller validation details. Each member wraps its result in ServiceResponse, and
 * all but GetConnectionString, GetAll, SetPermission and GetSQLServerDetails are asynchronous.
 * RegisterService returns a HandhakeAuthModel, and the later update, journaling and capability
 * calls are keyed by a service Guid.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Models.WF;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.SharedInfra.IServices
{
    /// <summary>
    /// Interface: Infra service
    /// </summary>
    public interface IInfraService
    {
        ServiceResponse<string> GetConnectionString();
        Task<ServiceResponse<HandhakeAuthModel>> RegisterService(InfraServicePostModel serviceDetails);
        Task<ServiceResponse<bool>> UnRegisterService(Guid serviceId);
        Task<ServiceResponse<bool>> UpdateServiceState(Guid servideId, InfraServiceStatusPutModel serviceDetails);
        Task<ServiceResponse<bool>> UpdateServiceSubState(Guid servideId, InfraServiceSubStatusPutModel serviceDetails);
        Task<ServiceResponse<bool>> UpdateServiceHealth(Guid servideId, InfraServiceHealthPutModel serviceDetails);
        Task<ServiceResponse<bool>> UpdateNode(InfraNodePutModel nodeDetails);       
        /// <summary>
        /// The optional predicate is written against the InfraServiceDetails entity, while the rows
        /// come back as GetInfraServicedetails. Callers therefore filter on entity fields, not on
        /// the returned model, and can compose further on the IQueryable.
        /// </summary>
        ServiceResponse<IQueryable<GetInfraServicedetails>> GetAll(Expression<Func<InfraServiceDetails, bool>> condition = null);
        Task<ServiceResponse<List<InfraNodeQueuesDetail>>> GetQueuesDetail(Guid NodeID);
        /// <summary>
        /// A journaling setting is addressed by the service Guid together with a machine name and a
        /// queue name, not by any single key.
        /// </summary>
        Task<ServiceResponse<bool>> UpdateQueueJournaling(Guid ServiceID, string MachineName, string QueueName, bool UseJournalQueue);

        ServiceResponse<bool> SetPermission(string messageType, string userName, string machineName);
        Task<ServiceResponse<InfraServiceDetails>> GetServiceDetailsById(Guid serviceId);

        ServiceResponse<GetSQLServerDetails> GetSQLServerDetails();

        Task<ServiceResponse<GetNodeDetilsWithEndpoint>> GetNodesWithEndpoints();

        Task<ServiceResponse<List<ControllerDetails>>> GetDataModelValidationDetails();

        /// <summary>
        /// UpdateWFEWorkerCapability and UpdateWorkerState share one parameter shape: a service
        /// Guid and a single bool.
        /// </summary>
        Task<ServiceResponse<bool>> UpdateWFEWorkerCapability(Guid serviceId, bool workerCapability);
        Task<ServiceResponse<bool>> UpdateWorkerState(Guid serviceId, bool workerCapability);

    }
}
