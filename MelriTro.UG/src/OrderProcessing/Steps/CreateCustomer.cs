/*
 * Resolves which customer tenant an order belongs to and stores it on the order context, as one
 * step that can be undone later. Execute looks up a tenant by the order's CRM account id. When
 * none is found, an on-premise target rebinds the ordering user's existing tenant to the order's
 * account and first records its old name and CRM id. Any other target adds a fresh Tenant instead.
 * Revert works only from the fields Execute leaves on the instance: target environment, whether
 * the customer was new, the user name and the old tenant values. It is only meaningful after
 * Execute has run on the same instance.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.UG.OrderProcessing.Steps
{
    public class CreateCustomer : IOrderStep
    {
        #region Private members

        private readonly ILogger<CreateCustomer> log = null;
        private readonly IUserRepository userRepository = null;
        private readonly ITenantRepository tenantRepository = null;
        private readonly ITenantLicConfigurationRepository tenantLicConfigurationRepository = null;
        private readonly ILicenseRepository licenseRepository = null;
        private readonly FinxContext finxContext = null;
        /// <summary>
        /// Set to true whenever no tenant matched the CRM account id, on both the on-premise and
        /// the add paths; Revert uses it to decide whether there is anything to undo.
        /// </summary>
        private bool isCustomerNew = false;
        /// <summary>
        /// Holds the tenant Execute found, rebound or created; Revert deletes or restores this
        /// instance.
        /// </summary>
        private Tenant tenant;
        private string targetEnv = string.Empty;
        /// <summary>
        /// These two hold the name and CRM id the user's tenant had before the on-premise
        /// rebinding, so Revert can write them back.
        /// </summary>
        private string oldCustomerName = string.Empty;
        private string oldCRMCustomerId = string.Empty;
        /// <summary>
        /// Recorded only on the on-premise path, so Revert can find the same user again by name.
        /// </summary>
        private string userName = string.Empty;

        #endregion Private members

        #region Constructor

        public CreateCustomer(ILoggerFactory logger,
                            ITenantRepository tenantRepository,
                            IUserRepository userRepository,
                            ITenantLicConfigurationRepository tenantLicConfigurationRepository)
        {
            log = new Microsoft.Extensions.Logging.Logger<CreateCustomer>(logger);
            this.tenantRepository = tenantRepository;
            this.userRepository = userRepository;
            this.tenantLicConfigurationRepository = tenantLicConfigurationRepository;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Returns true on every path that completes. Each rejected case throws a FinxException,
        /// and any exception is logged and rethrown, so callers never receive false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Execute(OrderProcessingContext orderContext)
        {
            try
            {
                log.LogDebug("Entering CreateCustomer step");
                tenant = await tenantRepository.GetSingle(x => x.CRMTenantId == orderContext.AccountInfo.CRMAccountId);
                targetEnv = orderContext.TargetEnvironment;
                if (tenant != null)
                {
                    log.LogDebug("Customer Exists Already");
                    // Guards against a tenant whose stored CRM id does not equal the order's
                    // account id, rejecting it with the DIFF_CRMID_ACCOUNT_NAME code.
                    if (!tenant.CRMTenantId.Equals(orderContext.AccountInfo.CRMAccountId))
                    {
                        log.LogError("The account exists in Connect but the provided CRM Account ID is different from the one stored in CONNECT");
                        throw new FinxException("The account exists in Connect but the provided CRM Account ID is different from the one stored in CONNECT", "DIFF_CRMID_ACCOUNT_NAME");
                    }
                    // A customer that already exists is no longer treated as in evaluation.
                    orderContext.InEvaluation = false;
                }
                else
                {
                    log.LogDebug("New Customer");
                    // The comparison ignores case, so "enterpriseonpremise" also selects this
                    // branch.
                    if (orderContext.TargetEnvironment.Equals("EnterpriseOnPremise", StringComparison.InvariantCultureIgnoreCase)
                        || orderContext.TargetEnvironment.Equals("ConnectOnPremise", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The ordering user must exist under the order's UserProfileId and must
                        // not be in the Deleted state; otherwise the order fails as
                        // InvalidFulfillmentContact.
                        var user = await userRepository.GetSingle(x => x.UserId == orderContext.UserProfileId && x.State != (byte)UserState.Deleted);
                        if (user != null)
                        {
                            userName = user.UserName;
                            var tenantConfiguration = await tenantLicConfigurationRepository.GetTenantConfigurationWithTenantData(x => x.TenantId == user.TenantId);
                            if (tenantConfiguration != null)
                            {
                                if (!tenantConfiguration.IgnoreCRMCustomerId)
                                {
                                    var msg = $"The account name and crm id in Order XML is different from the one saved in database. Activation code is for some other account.";
                                    log.LogError(msg);
                                    throw new FinxException(msg, "DIFF_CRMID_ACCOUNT_NAME");
                                }
                                // Old values are captured before the tenant is overwritten,
                                // because Revert restores them from these fields.
                                oldCustomerName = tenantConfiguration.Tenant.Name;
                                oldCRMCustomerId = tenantConfiguration.Tenant.CRMTenantId;
                                tenant = tenantConfiguration.Tenant;
                                tenant.Name = orderContext.AccountInfo.Name;
                                tenant.CRMTenantName = orderContext.AccountInfo.Name;
                                tenant.CRMTenantId = orderContext.AccountInfo.CRMAccountId;
                                tenant.ModifiedDate = DateTime.UtcNow;
                                tenantRepository.Update(tenant);
                                tenantConfiguration.IgnoreCRMCustomerId = false;
                                tenantConfiguration.ModifiedDate = DateTime.UtcNow;
                                tenantLicConfigurationRepository.Update(tenantConfiguration);
                                // This path saves the tenant-configuration changes at once, while
                                // the add path below issues no save call in this method.
                                tenantLicConfigurationRepository.SaveChanges();
                            }
                            else
                            {
                                var msg = $"Account configuration missing. Database corrupted.";
                                log.LogError(msg);
                                throw new FinxException(msg, "ACCOUNT_CONFIG_MISSING");
                            }
                        }
                        else
                        {
                            var msg = $"Invalid License Admin.";
                            log.LogError(msg);
                            throw new FinxException(msg, "InvalidFulfillmentContact");
                        }
                    }
                    else
                    {
                        // add tenant
                        tenant = new Tenant();
                        tenant.Name = orderContext.AccountInfo.Name;
                        tenant.CRMTenantName = orderContext.AccountInfo.Name;
                        tenant.CRMTenantId = orderContext.AccountInfo.CRMAccountId;
                        tenantRepository.Add(tenant);
                    }
                    // Both new-customer paths mark the customer as new, on the context and on the
                    // instance.
                    orderContext.IsCustomerNew = isCustomerNew = true;
                }
                orderContext.Customer = tenant;
                log.LogDebug("Exiting CreateCustomer step");
                return true;
            }
            catch (Exception ex)
            {
                log.LogError(ex, "Exception");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        public void Revert()
        {
            // Despite its name, this is true only when the target is neither on-premise
            // environment.
            var commonOnpremCondition = !targetEnv.Equals("EnterpriseOnPremise", StringComparison.InvariantCultureIgnoreCase) && !targetEnv.Equals("ConnectOnPremise", StringComparison.InvariantCultureIgnoreCase);
            if (isCustomerNew && commonOnpremCondition)
            {
                // The added tenant and its configuration are deleted only when a configuration row
                // exists for that tenant; without one, nothing is removed.
                TenantLicConfiguration tenantConfiguration = tenantLicConfigurationRepository.Get(x => x.TenantId == tenant.TenantId).FirstOrDefault();
                if (tenantConfiguration != null)
                {
                    tenantLicConfigurationRepository.Delete(tenantConfiguration);
                    tenantRepository.Delete(tenant);
                }
            }

            if (targetEnv.Equals("EnterpriseOnPremise", StringComparison.InvariantCultureIgnoreCase)
                         || targetEnv.Equals("ConnectOnPremise", StringComparison.InvariantCultureIgnoreCase))
            {
                // Undoes the rebinding. The flag is set back to true so the rebinding can be
                // retried, and the tenant's old name and CRM id are written back.
                if (isCustomerNew)
                {
                    // The user is found again by the name recorded in Execute.
                    var user = userRepository.Get(x => x.UserName == userName).FirstOrDefault();
                    var tenantConfiguration = tenantLicConfigurationRepository.Get(x => x.TenantId == user.TenantId).FirstOrDefault();
                    if (tenantConfiguration != null)
                    {
                        tenantConfiguration.IgnoreCRMCustomerId = true;
                        tenantLicConfigurationRepository.Update(tenantConfiguration);
                        tenant = tenantConfiguration.Tenant;
                        tenant.Name = oldCustomerName;
                        tenant.CRMTenantName = oldCustomerName;
                        tenant.CRMTenantId = oldCRMCustomerId;
                        tenant.ModifiedDate = DateTime.UtcNow;
                        tenantRepository.Update(tenant);
                    }
                }
            }
        }

        #endregion Public Methods

        #region Private Methods
        private string GetDomainNameFromEmail(string emailAddress)
        {
            var startIndex = emailAddress.IndexOf("@") + 1;
            var stopIndex = emailAddress.Length;
            return emailAddress.Substring(startIndex, stopIndex - startIndex);
        }

        private bool IsTheDomainNameValid(string userDomainName, string customerDomainName)
        {
            // The customer value is a caret-separated list, and the match ignores case through
            // ToUpper. "B.COM" against "a.org^b.com" returns true on the second entry.
            var allCustomerDomainNames = customerDomainName.Split('^');
            bool isValid = false;
            foreach (var eachName in allCustomerDomainNames)
            {
                if (userDomainName.ToUpper().Equals(eachName.ToUpper()))
                {
                    isValid = true;
                    break;
                }
            }
            return isValid;
        }
        #endregion Private Methods
    }
}
