/*
 * Creates or updates a tenant-scoped application default for an email template key, and loads a
 * tenant's incoming mail settings. GetApplicationDefaultAsyncForEmailTemplate looks up the
 * application master entry for the key, then either creates a default from its value or updates an
 * existing global default. GetEmailSettingsAsync reads the settings from the cache service and, on
 * a miss, builds them from the stored application defaults. The settings are then written back to
 * the cache under the same tenant key.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Threading.Tasks;
using System.Linq;
using MelriTro.Caching;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
using Unity;
using MelriTro.QMS;
using MelriTro.SharedInfra.IServices;
using MelriTro.UG;
using MelriTro.Workflow.Shared;
using System.Data;

namespace MelriTro.UG.Services
{
    /// <summary>
    /// Application Default service
    /// </summary>
    public partial class ApplicationDefaultsService : IApplicationDefaultsService, IEmailSettingStore
    {
        /// <summary>
        /// Only an operation exactly equal to "Create" (case-sensitive) takes the create path; any
        /// other non-null value, such as "Update", falls to the update path. The master entry's
        /// value seeds both paths.
        /// </summary>
        public async Task<ServiceResponse<GetApplicationDefaults>> GetApplicationDefaultAsyncForEmailTemplate(string key, byte enumCategory, string operation)
        {
            this.logger.LogInformation("Entering");
            // Both branches read applicationMaster.Result, so the key is expected to exist in the
            // application master.
            ServiceResponse<GetApplicationMasterModel> applicationMaster = await this.applicationMasterService.GetApplicationMasterByKey(key);
            ServiceResponse<GetApplicationDefaults> getApplicationDefaults = new ServiceResponse<GetApplicationDefaults>();
            if (operation.Equals("Create"))
            {
                // The new default has no solution and tenant scope, with a single category detail
                // pairing the requested key with the master value.
                var createApplicationDefaultObj = new CreateApplicationDefaults()
                {
                    Category = (EnumKeyCategory)enumCategory,
                    SolutionId = null,
                    Scope = EnumScope.Tenant,
                    categoryDetails = new List<CategoryDetails>()
                    {
                        new CategoryDetails()
                        {
                            KeyName = key,
                            KeyValue = applicationMaster.Result.Value
                        }
                    }
                };
                ServiceResponse<List<GetApplicationDefaults>> createAppDefaultResponse = await this.CreateAppDefaults(createApplicationDefaultObj);
                // CreateAppDefaults returns a list; only its first item is handed back, or null if
                // the list is empty.
                getApplicationDefaults.Result = createAppDefaultResponse.Result.FirstOrDefault();
                getApplicationDefaults.ResponseStatus = ResponseStatus.Success;
                this.logger.LogInformation("Exiting");
                return getApplicationDefaults;
            }
            else
            {
                // Key and value come from the master entry, and both logos are blank.
                UpdateCompanyBrandingDefaults updateCompanyBrandingDefaults = new UpdateCompanyBrandingDefaults()
                {
                    SolutionId = null,
                    KeyName = applicationMaster.Result.Key,
                    KeyValue = applicationMaster.Result.Value,
                    CompanyLogo = string.Empty,
                    HeaderLogo = string.Empty
                };
                this.logger.LogInformation("Exiting");

                // The response from UpdateGlobalDefaultByKey is returned as is, including its
                // status.
                getApplicationDefaults = await this.UpdateGlobalDefaultByKey(updateCompanyBrandingDefaults, 0, enumCategory, key);
                return getApplicationDefaults;
            }
         
          
        }

        /// <summary>
        /// Gets the email settings
        /// </summary>
        /// <param name="TenantId">The tenant ID.</param>
        /// <inheritdoc/>
        public async Task<ServiceResponse<IncomingMailConfigurations>> GetEmailSettingsAsync(Guid TenantId)
        {
            this.logger.LogDebug("Entering");

            ServiceResponse<IncomingMailConfigurations> serviceResponse = new ServiceResponse<IncomingMailConfigurations>();
            IncomingMailConfigurations emailConfigurations = new IncomingMailConfigurations();

            this.logger.LogInformation("Calling cacheKeyGenerator for generating cache keys");
            // The key depends only on the tenant ID and the entity type, so all callers for one
            // tenant share one cache entry.
            string cacheKey = this.cacheKeyGenerator.GenerateKey(TenantId.ToString(), string.Empty, string.Empty, CacheEntity.IncomingEmailSettings);
            this.logger.LogDebug("Get value from cache for key {0}", cacheKey);
            IncomingMailConfigurations cacheEmailConfigurations;
            // A lookup that succeeds but yields null is treated as a miss and reloads from the
            // database.
            if (this.cacheService.GetValue(cacheKey, out cacheEmailConfigurations) && cacheEmailConfigurations != null)
            {
                emailConfigurations = cacheEmailConfigurations;
                this.logger.LogInformation("IncomingEmailSettings read from cache.");
            }
            else
            {
                this.logger.LogInformation("Cache doesn't contain IncomingEmailSettings");
                // Only tenant-scoped APP_GLOBAL email-setting rows for the three mail keys are
                // fetched.
                List<ApplicationDefaults> applicationDefaultsList = await this.applicationDefaultDal.Get(x => x.ResourceType == (byte)EnumResourceType.APP_GLOBAL && x.TenantId == TenantId && x.KeyCategory == (byte) EnumKeyCategory.EmailSetting && x.Scope == (byte)EnumScope.Tenant && (x.Key == "IncomingMailServerType" || x.Key == "IncomingMailServerSettings" || x.Key == "EmailApprovalAccount")).ToListAsync();
                // With no matching rows the call fails with MAIL_SERVER_CONFIGURATION_MISSING, and
                // nothing is cached, so the next call queries again.
                if (applicationDefaultsList.Count() == 0)
                {
                    serviceResponse.ResponseStatus = ResponseStatus.Failure;
                    serviceResponse.AddError("MAIL_SERVER_CONFIGURATION_MISSING", "Email settings are not Configured");
                    this.logger.LogDebug("Mail Settings not found");
                    return serviceResponse;
                }

                // Fields whose key has no stored row stay null. For example, if only the server
                // type row exists, EmailSettings and EmailApprovalAccount remain null, yet the
                // result is still a success.
                emailConfigurations.TenantId = TenantId;
                emailConfigurations.ServerType = null;
                emailConfigurations.EmailSettings = null;
                emailConfigurations.EmailApprovalAccount = null;
                // Rows are applied in list order, so if a key appears twice, the later row
                // overwrites the earlier one.
                applicationDefaultsList.ForEach(settingDefault =>
                {
                    switch (settingDefault.Key)
                    {
                        case EmailAddressKeys.IncomingMailServerType:
                            this.logger.LogInformation(EmailAddressKeys.IncomingMailServerType);
                            emailConfigurations.ServerType = settingDefault.KeyValue;
                            break;

                        case EmailAddressKeys.IncomingMailServerSettings:
                            this.logger.LogInformation(EmailAddressKeys.IncomingMailServerSettings);
                            // The stored value is converted into a string-to-string dictionary by
                            // CommonUtil.CastDynamicToType, which is also given the tenant ID.
                            emailConfigurations.EmailSettings = CommonUtil.CastDynamicToType<Dictionary<string, string>>(TenantId, settingDefault.KeyValue);
                            break;

                        case EmailAddressKeys.EmailApprovalAccount:
                            this.logger.LogInformation(EmailAddressKeys.EmailApprovalAccount);
                            emailConfigurations.EmailApprovalAccount = settingDefault.KeyValue.ToString();
                            break;

                        default:
                            break;
                    }
                });

                this.logger.LogInformation("Adding IncomingEmailSettings  to cache");
                // The same object that is returned is the one cached, including any settings that
                // were left null.
                this.cacheService.AddOrUpdate(cacheKey, emailConfigurations);
            }

            // Reached after both a cache hit and a database load, and both report success.
            serviceResponse.Result = emailConfigurations;
            serviceResponse.ResponseStatus = ResponseStatus.Success;

            this.logger.LogDebug("Exiting");
            return serviceResponse;
        }
    }
}
