/*
 * Reads a tenant's outgoing or incoming mail configuration. It tries the cache first and, on a
 * miss, loads tenant-scoped email-settings rows from the application defaults store. It folds
 * those rows into one configuration object, caches it and wraps it in a ServiceResponse. Both
 * methods follow the same path and use the same logger, cacheKeyGenerator, cacheService and
 * applicationDefaultDal members. The outgoing query also requires the APP_GLOBAL resource type and
 * rejects rows with empty values; the incoming one does neither.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using System.Data.Entity;
using MelriTro.Caching;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Newtonsoft.Json;
using MelriTro.Workflow.Shared;
using Microsoft.Extensions.Logging;
#endregion Namespaces

namespace MelriTro.UG.Services
{
    /// <summary>
    ///  Service class for ApplicationDefaults.
    /// </summary>
    public partial class ApplicationDefaultsService : IApplicationDefaultsService, IEmailSettingStore
    {
        #region GetOutgoingEmailSettings
        public async Task<ServiceResponse<OutgoingMailConfigurations>> GetOutgoingEmailSettings(Guid TenantId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<OutgoingMailConfigurations> _result = new ServiceResponse<OutgoingMailConfigurations>();
            OutgoingMailConfigurations EmailConfigurations = new OutgoingMailConfigurations();
            string _cacheKey;

            logger.LogInformation("Calling cacheKeyGenerator for generating cache keys");
            // The key depends only on the tenant id and CacheEntity.OutgoingEmailSettings. The
            // incoming method passes a different CacheEntity value, so each direction is cached
            // separately per tenant.
            _cacheKey = cacheKeyGenerator.GenerateKey(TenantId.ToString(), string.Empty, string.Empty, CacheEntity.OutgoingEmailSettings);

            logger.LogDebug("Get value from cache for key {0}", _cacheKey);
            bool cacheSuccess = cacheService.GetValue<OutgoingMailConfigurations>(_cacheKey, out var outgoingEmailSettings);

            // A hit whose stored value is null counts as a miss, so the database is queried again.
            if (cacheSuccess && outgoingEmailSettings != null)
            {
                EmailConfigurations = outgoingEmailSettings;
                logger.LogInformation("OutgoingEmailSettings read from cache.");
            }
            else
            {
                logger.LogInformation("OutgoingEmailSettings not found in cache.");

                // Only the three outgoing keys are requested; any other email-settings row for the
                // tenant is ignored.
                List<ApplicationDefaults> ap_data = await applicationDefaultDal.Get(x => x.ResourceType == (byte)EnumResourceType.APP_GLOBAL & x.TenantId == TenantId &&
                x.KeyCategory == (byte)EnumKeyCategory.EmailSettings &&
                x.Scope == (byte)EnumScope.Tenant &&
                (x.Key == "OutgoingMailServerType" || x.Key == "OutgoingMailServerSettings" || x.Key == "FromAddress"))
                    .ToListAsync();

                // No entry is cached here, so every later call for a tenant without rows hits the
                // database again. Result is left unset on this path.
                if (ap_data.Count() == 0)
                {
                    _result.ResponseStatus = ResponseStatus.ResourceNotFound;
                    _result.AddError("No_Defaults_Found", "There are no application defaults for this app");
                    logger.LogDebug("Mail Settings not found");
                    return _result;
                }
                else
                {
                    EmailConfigurations.TenantId = TenantId;
                    // Starting from null means any key absent from the rows stays null. For
                    // example, if only a FromAddress row exists, the response is still Success
                    // with ServerType and EmailSettings null, and that partial object is cached.
                    EmailConfigurations.ServerType = null;
                    EmailConfigurations.EmailSettings = null;
                    EmailConfigurations.fromAddress = null;

                    ap_data.ForEach(x =>
                    {

                        // An empty or null value throws out of the ForEach, and therefore out of
                        // the method. The configuration built so far is discarded and nothing is
                        // cached.
                        if (x.KeyValue == null || x.KeyValue == "")
                            throw new FinxException("MAIL_SERVER_CONFIGURATION_MISSING", "Email settings are not Configured");

                        // If the store returns two rows with the same key, the later row in the
                        // list overwrites the earlier one.
                        switch (x.Key)
                        {
                        case "OutgoingMailServerType":
                            EmailConfigurations.ServerType = x.KeyValue;
                            break;
                        case "OutgoingMailServerSettings":
                            if (x.KeyValue != null && x.KeyValue != "")
                                EmailConfigurations.EmailSettings = JsonConvert.DeserializeObject<Dictionary<string, string>>(x.KeyValue);
                            break;
                        case "FromAddress":
                            EmailConfigurations.fromAddress = x.KeyValue;
                            break;
                        default: break;
                        }
                    });
                    logger.LogInformation("OutgoingEmailSettings added to cache");
                    // From now on, calls for this tenant return this object without querying the
                    // database.
                    cacheService.AddOrUpdate(_cacheKey, EmailConfigurations);
                }
            }
            _result.Result = EmailConfigurations;
            _result.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Exiting");
            return _result;

        }
        #endregion GetOutgoingEmailSettings

        #region GetIncomingEmailSettings
        public async Task<ServiceResponse<IncomingMailConfigurations>> GetIncomingEmailSettings(Guid TenantId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<IncomingMailConfigurations> _result = new ServiceResponse<IncomingMailConfigurations>();
            IncomingMailConfigurations EmailConfigurations = new IncomingMailConfigurations();
            string _cacheKey;

            logger.LogInformation("Calling cacheKeyGenerator for generating cache keys");
            // Same key scheme as the outgoing method but with CacheEntity.IncomingEmailSettings.
            _cacheKey = cacheKeyGenerator.GenerateKey(TenantId.ToString(), string.Empty, string.Empty, CacheEntity.IncomingEmailSettings);

            logger.LogDebug("Get value from cache for key {0}", _cacheKey);
            bool cacheSuccess = cacheService.GetValue<IncomingMailConfigurations>(_cacheKey, out var incomingEmailSettings);

            if (cacheSuccess && incomingEmailSettings != null)
            {
                EmailConfigurations = incomingEmailSettings;
                logger.LogInformation("IncomingEmailSettings read from cache.");
            }
            else
            {
                logger.LogInformation("IncomingEmailSettings not found in cache.");

                // Unlike the outgoing query, this one does not filter on ResourceType. Rows of any
                // resource type with these keys are therefore picked up.
                List<ApplicationDefaults> ap_data = await applicationDefaultDal.Get(x => x.TenantId == TenantId &&
                x.KeyCategory == (byte)EnumKeyCategory.EmailSettings &&
                x.Scope == (byte)EnumScope.Tenant &&
                (x.Key == "IncomingMailServerType" || x.Key == "IncomingMailServerSettings" || x.Key == "EmailApprovalAccount"))
                    .ToListAsync();

                // As with outgoing settings, a miss is not cached and Result stays unset.
                if (ap_data.Count() == 0)
                {
                    _result.ResponseStatus = ResponseStatus.ResourceNotFound;
                    _result.AddError("No_Defaults_Found", "There are no application defaults for this app");
                    logger.LogDebug("Incoming Mail Settings not found");
                    return _result;
                }
                else
                {
                    EmailConfigurations.TenantId = TenantId;
                    EmailConfigurations.ServerType = null;
                    EmailConfigurations.EmailSettings = null;
                    EmailConfigurations.EmailApprovalAccount = null;

                    // Empty values are accepted here and copied as they are. An empty
                    // IncomingMailServerType or EmailApprovalAccount yields an empty or null field
                    // rather than an error.
                    ap_data.ForEach(x =>
                    {
                        switch (x.Key)
                        {
                        case "IncomingMailServerType":
                            EmailConfigurations.ServerType = x.KeyValue;
                            break;
                        case "IncomingMailServerSettings":
                            // An empty settings value leaves EmailSettings null instead of
                            // reaching the deserializer, which would return null for it anyway.
                            if (x.KeyValue != null && x.KeyValue != "")
                                EmailConfigurations.EmailSettings = JsonConvert.DeserializeObject<Dictionary<string, string>>(x.KeyValue);
                            break;
                        case "EmailApprovalAccount":
                            EmailConfigurations.EmailApprovalAccount = x.KeyValue;
                            break;
                        default: break;
                        }
                    });
                    logger.LogInformation("IncomingEmailSettings added to cache");
                    // The cached object may have null fields when some of the three keys had no
                    // row.
                    cacheService.AddOrUpdate(_cacheKey, EmailConfigurations);
                }
            }
            _result.Result = EmailConfigurations;
            _result.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Exiting");
            return _result;

        }
        #endregion GetIncomingEmailSettings
    }
}
