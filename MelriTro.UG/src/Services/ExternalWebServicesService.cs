/*
 * Keeps the external web service connection records of the current tenant: it lists them, creates
 * them, updates them and deletes them in batches, and wraps every result in a ServiceResponse with
 * a status and error codes. Tenant, teamspace and user identity are read from the shared
 * FinxContext on each call, so that context must be filled in before any method runs. Writes go
 * through the repository and are committed with SaveChangesAsync. When auditing is enabled,
 * snapshots taken before and after a change are serialized to JSON with the API key masked and
 * handed to the audit log. Rows with ScopeId 0 pair with the tenant id in ScopeRefId, and rows
 * with ScopeId 1 pair with a teamspace id.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.UG.Services
{
    /// <summary>
    /// Class ExternalWebServicesService
    /// </summary>
    /// <seealso cref="MelriTro.SharedInfra.IServices.IExternalWebServicesService" />
    public class ExternalWebServicesService : IExternalWebServicesService
    {
        private readonly ILogger<ExternalWebServicesService> logger;
        private readonly IExternalWebServiceRepository externalWebServiceRepository = null;
        private readonly IExternalWebServiceRepository webServiceRepository = null;
        /// <summary>
        /// Supplies TenantId, TeamspaceId and LoggedInUserId. Several methods read these with
        /// .Value, which throws InvalidOperationException if the context value is unset.
        /// </summary>
        private readonly FinxContext finxContext = null;
        /// <summary>
        /// Encrypts SecretCode with SharedInfraConstants.EncryptionKey before it is stored, so the
        /// repository only ever receives ciphertext.
        /// </summary>
        private IEncryption encryption = null;
        /// <summary>
        /// Each audit step first checks IsAuditEnabled, so no snapshot JSON is built when auditing
        /// is off.
        /// </summary>
        private readonly IAuditLog auditLogger = null;
        private IImpersonator impersonator = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalWebServicesService"/> class.
        /// </summary>
        /// <param name="externalWebServiceRepository">The external web service repository.</param>
        /// <param name="webServiceRepository">The web service repository.</param>
        /// <param name="finxContext">The finx context.</param>
        public ExternalWebServicesService(IExternalWebServiceRepository externalWebServiceRepository, IExternalWebServiceRepository webServiceRepository, FinxContext finxContext, ILogger<ExternalWebServicesService> logger, IEncryption encryption, IAuditLog auditLog, IImpersonator impersonator)
        {
           
            this.externalWebServiceRepository = externalWebServiceRepository;
            this.webServiceRepository = webServiceRepository;
            this.finxContext = finxContext;
            this.logger = logger;
            this.encryption = encryption;
            auditLogger = auditLog;
            this.impersonator = impersonator;
        }

        /// <summary>
        /// Gets the web services.
        /// </summary>
        /// <returns>ServiceResponse&lt;IQueryable&lt;ExternalWebServiceModel&gt;&gt;.</returns>
        public ServiceResponse<IQueryable<ExternalWebServiceModel>> GetWebServices()
        {
            logger.LogDebug("Entering");
            var response = new ServiceResponse<IQueryable<ExternalWebServiceModel>>();

            // Matches only rows of the current tenant with ScopeId 0 whose ScopeRefId is the
            // tenant id. The projection leaves out SecretCode, so callers never receive the stored
            // secret.
            response.Result = webServiceRepository.Get(x => x.TenantId == finxContext.TenantId && x.ScopeRefId == finxContext.TenantId && x.ScopeId == 0, 0)
                .Select(x => new ExternalWebServiceModel()
                {
                    ConnectionName = x.ConnectionName,
                    URL = x.URL,
                    APIKey = x.APIKey,
                    ModifiedDate = x.ModifiedDate,
                    ModifiedBy = x.ModifiedBy,
                    CreatedBy = x.CreatedBy,
                    CreatedDate = x.CreatedDate,
                    TenantId = x.TenantId,
                    ScopeId = x.ScopeId,
                    ScopeRefId = x.ScopeRefId
                }).AsQueryable();

            // Success is set even when no rows match; an empty result is not reported as NotFound.
            response.ResponseStatus = ResponseStatus.Success;

            logger.LogDebug("Exiting");

            return response;
        }

        /// <summary>
        /// Returns the tenant-level rows (ScopeId 0 with ScopeRefId equal to the tenant) together
        /// with the rows scoped to the current teamspace. Because &amp;&amp; binds tighter than ||,
        /// the TenantId check applies only to the ScopeId 1 branch. As in GetWebServices,
        /// SecretCode is not projected.
        /// </summary>
        public ServiceResponse<IQueryable<ExternalWebServiceModel>> GetWebServicesTeamspace()
        {
            logger.LogDebug("Entering");
            var response = new ServiceResponse<IQueryable<ExternalWebServiceModel>>();
            // The Guid is parsed from the string form of TeamspaceId, so a value that does not
            // format as a GUID throws FormatException here.
            var teamspaceId = new Guid(finxContext.TeamspaceId.ToString());

            response.Result = webServiceRepository.GetWebServicesTeamspace(x => (x.ScopeId == 0 && x.ScopeRefId == finxContext.TenantId
                                                                                    || x.ScopeId == 1 && x.ScopeRefId == finxContext.TeamspaceId && x.TenantId == finxContext.TenantId), 0,1,teamspaceId)
                .Select(x => new ExternalWebServiceModel()
                {
                    ConnectionName = x.ConnectionName,
                    URL = x.URL,
                    APIKey = x.APIKey,
                    ModifiedDate = x.ModifiedDate,
                    ModifiedBy = x.ModifiedBy,
                    CreatedBy = x.CreatedBy,
                    CreatedDate = x.CreatedDate,
                    TenantId = x.TenantId,
                    ScopeId = x.ScopeId,
                    ScopeRefId = x.ScopeRefId
                }).AsQueryable();

            // Enumerates the query once inside the method, so any query error is raised here
            // rather than in the caller.
            var list = response.Result.ToList();

            response.ResponseStatus = ResponseStatus.Success;

            logger.LogDebug("Exiting");

            return response;
        }

        /// <summary>
        /// Adds the web service.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>Task&lt;ServiceResponse&lt;ExternalWebServiceModel&gt;&gt;.</returns>
        public async Task<ServiceResponse<ExternalWebServiceModel>> AddWebService(ExternalWebServiceModel data)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<ExternalWebServiceModel>();
          
            // The duplicate check compares the trimmed name against every row of the tenant,
            // whatever its scope. Adding "Payroll  " when "Payroll" already exists in any
            // teamspace fails with Connection_Name_Duplicate. A null ConnectionName throws at
            // Trim.
            var webDBObj = webServiceRepository.Get(x => x.ConnectionName == data.ConnectionName.Trim() && x.TenantId == (Guid)finxContext.TenantId).FirstOrDefault();

            if (webDBObj != null)
            {
                logger.LogError($"External Web Service {data.ConnectionName} already exists");

                serviceResponse.ResponseStatus = ResponseStatus.Failure;
                serviceResponse.AddError("Connection_Name_Duplicate", "Connection_Name_Duplicate");
                return serviceResponse;
            }

            var oldValues = string.Empty;

            // The input model itself is changed: its SecretCode becomes ciphertext, or null if it
            // was empty, before it is mapped. The Result returned later therefore carries the
            // encrypted value, not the plaintext.
            data.SecretCode = !string.IsNullOrEmpty(data.SecretCode) ? encryption.EncryptString(data.SecretCode, SharedInfraConstants.EncryptionKey) : null;
            webDBObj = UGMap.mapper.Map<ExternalWebServiceModel, ExternalWebServices>(data);
            // The name is trimmed again on the entity so that the stored value matches the trimmed
            // form used by the lookups.
            webDBObj.ConnectionName = webDBObj.ConnectionName.Trim();
            webDBObj.CreatedDate = webDBObj.ModifiedDate = DateTime.UtcNow;
            // TenantId and CreatedBy/ModifiedBy always come from the context, overriding anything
            // the mapper copied from the input. ScopeId and ScopeRefId keep the values mapped from
            // the caller's model.
            webDBObj.TenantId = finxContext.TenantId.Value;
            webDBObj.ScopeId = webDBObj.ScopeId;
            webDBObj.ScopeRefId = webDBObj.ScopeRefId;
            webDBObj.CreatedBy = webDBObj.ModifiedBy = finxContext.LoggedInUserId.Value;
            // The entity returned by Add is kept, so the audit snapshot below is built from the
            // object the repository tracks.
            webDBObj = webServiceRepository.Add(webDBObj);

            await webServiceRepository.SaveChangesAsync();

            // Auditing runs after the commit. oldValues stays empty because a newly created record
            // has no prior state.
            if(auditLogger.IsAuditEnabled())
            {
                var newValues = GetWebServiceAuditValues(webDBObj);
                auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.WebService, Guid.NewGuid(), oldValues, newValues, string.Empty, EnumActivity.Create);
            }
            
            logger.LogInformation($"Newly created Web Service Connection: {data.ConnectionName}");

            // Created tells the caller that a new record was made, unlike the Success returned by
            // updates.
            serviceResponse.ResponseStatus = ResponseStatus.Created;
            serviceResponse.Result = data;

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Updates the web service.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>Task&lt;ServiceResponse&lt;ExternalWebServiceModel&gt;&gt;.</returns>
        public async Task<ServiceResponse<ExternalWebServiceModel>> UpdateWebService(ExternalWebServiceModel data)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<ExternalWebServiceModel>();

            // The connection name, trimmed, acts as the key within the tenant across all scopes. A
            // record therefore cannot be renamed here, and an unknown name returns NotFound.
            var webDBObj = webServiceRepository.Get(x => x.ConnectionName == data.ConnectionName.Trim() && x.TenantId == (Guid)finxContext.TenantId).FirstOrDefault();

            if (webDBObj == null)
            {
                logger.LogError($"External Web Service Connection {data.ConnectionName} doesn't exist");

                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("Connection_NotFound", $"Connection Name {data.ConnectionName} not found");
                return serviceResponse;
            }

            var oldValues = string.Empty;

            // The old snapshot must be taken before the fields below are changed, otherwise the
            // old and new values would be identical.
            if(auditLogger.IsAuditEnabled())
            {
                oldValues = GetWebServiceAuditValues(webDBObj);
            }

            // Only URL, APIKey, SecretCode and the modified stamps change; ConnectionName, scope
            // and created fields stay as stored.
            webDBObj.URL = data.URL;
            webDBObj.APIKey = data.APIKey;

            // A null or empty SecretCode in the request sets the stored secret to null instead of
            // keeping the previous one.
            webDBObj.SecretCode = !string.IsNullOrEmpty(data.SecretCode) ? encryption.EncryptString(data.SecretCode, SharedInfraConstants.EncryptionKey) : null;
            webDBObj.ModifiedDate = DateTime.UtcNow;
            webDBObj.ModifiedBy = finxContext.LoggedInUserId.Value;
           
            webServiceRepository.Update(webDBObj);

            if(auditLogger.IsAuditEnabled())
            {
                // The new snapshot is read from the changed entity in memory, before
                // SaveChangesAsync commits it.
                var newvalues = GetWebServiceAuditValues(webDBObj);
                auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.WebService, Guid.NewGuid(), oldValues, newvalues, $"updating external web service connection with name {webDBObj.ConnectionName}", EnumActivity.Update);
            }

            await webServiceRepository.SaveChangesAsync();

            logger.LogInformation($"Updated External Web Service Connection: {data.ConnectionName}");

            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = data;

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Deletes the web services.
        /// </summary>
        /// <param name="conName">Name of the con.</param>
        /// <returns>Task&lt;ServiceResponse&lt;System.Boolean&gt;&gt;.</returns>
        public async Task<ServiceResponse<bool>> DeleteWebServices(string[] conName)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<bool>();

            // Matches only tenant-level rows (ScopeId 0, ScopeRefId equal to the tenant) whose
            // names appear in conName.
            var dbObj = await webServiceRepository.Get(x => x.ScopeId == 0 && x.ScopeRefId == finxContext.TenantId && conName.Contains(x.ConnectionName)).ToListAsync();

            // Deletion is all-or-nothing: every requested name must match one row. For ["A","B"]
            // where only A exists, 1 != 2, so the result is BadRequest and nothing is deleted. A
            // repeated name such as ["A","A"] also fails, because it matches a single row.
            if (dbObj != null && dbObj.Count.Equals(conName.Count()))
            {
                var oldValues = string.Empty;

                if (auditLogger.IsAuditEnabled())
                {
                    // All matched rows are captured as one JSON array before they are deleted.
                    oldValues = GetWebServiceAuditValues(dbObj);
                }

                webServiceRepository.DeleteRange(dbObj);

                await webServiceRepository.SaveChangesAsync();

                if (auditLogger.IsAuditEnabled())
                {
                    auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.WebService, Guid.NewGuid(), oldValues, string.Empty, "Deleting External Web Service connections", EnumActivity.Delete);
                }

                // Joins the deleted names with ", ", so A and B are logged as "A, B".
                logger.LogInformation($"Delete External Web Service Connections: {dbObj.Select(x => x.ConnectionName).Aggregate((a, b) => $"{a}, {b}")}");

                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                logger.LogWarning("Connection Mismatch");
                serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
                serviceResponse.AddError("Connection_Mismatch", "Connections do not match");
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Works like DeleteWebServices but only over rows with ScopeId 1 for the current
        /// teamspace. A tenant-level name in the list finds no match and causes
        /// Connection_Mismatch.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeleteWebServicesByTeamspace(string[] conName)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<bool>();

            var dbObj = await webServiceRepository.Get(x => x.ScopeId == 1 && x.ScopeRefId == finxContext.TeamspaceId && conName.Contains(x.ConnectionName)).ToListAsync();

            if (dbObj != null && dbObj.Count.Equals(conName.Count()))
            {
                var oldValues = string.Empty;

                if (auditLogger.IsAuditEnabled())
                {
                    oldValues = GetWebServiceAuditValues(dbObj);
                }

                webServiceRepository.DeleteRange(dbObj);

                await webServiceRepository.SaveChangesAsync();

                if (auditLogger.IsAuditEnabled())
                {
                    auditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.WebService, Guid.NewGuid(), oldValues, string.Empty, "Deleting External Web Service connections", EnumActivity.Delete);
                }

                logger.LogInformation($"Delete External Web Service Connections: {dbObj.Select(x => x.ConnectionName).Aggregate((a, b) => $"{a}, {b}")}");

                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                logger.LogWarning("Connection Mismatch");
                serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
                serviceResponse.AddError("Connection_Mismatch", "Connections do not match");
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Builds the audit JSON for one record. APIKey is masked, while SecretKey holds SecretCode
        /// exactly as it is stored on the entity.
        /// </summary>
        private string GetWebServiceAuditValues(ExternalWebServices webService)
        {
            var audit = new { ConnectionName = webService.ConnectionName, URL = webService.URL, APIKey = SanitizeString(webService.APIKey), SecretKey = webService.SecretCode };
            return JsonConvert.SerializeObject(audit);
        }

        /// <summary>
        /// Same fields as the single-record overload, but serialized as a JSON array with one
        /// object per record.
        /// </summary>
        private string GetWebServiceAuditValues(List<ExternalWebServices> webServices)
        {
            var audit = webServices.Select(webService => new { ConnectionName = webService.ConnectionName, URL = webService.URL, APIKey = SanitizeString(webService.APIKey), SecretKey = webService.SecretCode });
            return JsonConvert.SerializeObject(audit);
        }

        /// <summary>
        /// Every non-empty key becomes the same eight asterisks, so its length is hidden. Null or
        /// empty becomes an empty string, which still shows whether a key was set.
        /// </summary>
        private string SanitizeString(string input)
        {
            return !string.IsNullOrEmpty(input) ? "********" : string.Empty;
        }
    }
}
