/*
 * Sets the mask mode for a new customer that has a Customer set. It loads the tenant's license
 * configuration, works out the mode from the target environment and the order's foundations, and
 * passes the changed row to the repository's Update. For an existing customer or a null Customer
 * it changes nothing and still returns true. Failures surface as exceptions rather than a false
 * return, including the FaultException when no mode matches. Revert does nothing.
 */
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using System.ServiceModel;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.UG.OrderProcessing.Steps
{
    /// <summary>
    /// Order step that sets the on-premise mask mode in the tenant license configuration, only for
    /// a new customer.
    /// </summary>
    public class SetOnpremiseMaskMode : IOrderStep
    {
        private readonly ILogger<SetOnpremiseMaskMode> log = default(ILogger<SetOnpremiseMaskMode>);
        private readonly ITenantLicConfigurationRepository tenantLicConfigurationRepository = default(ITenantLicConfigurationRepository);
        /// <summary>
        /// Copied from the context on each run.
        /// </summary>
        private bool isCustomerNew = false;
        public SetOnpremiseMaskMode(ILoggerFactory logger, ITenantLicConfigurationRepository tenantLicConfigurationRepository)
        {
            log = new Logger<SetOnpremiseMaskMode>(logger);
            this.tenantLicConfigurationRepository = tenantLicConfigurationRepository;
        }

        public async Task<bool> Execute(OrderProcessingContext orderContext)
        {
            log.LogDebug("Entering SetOnpremiseMaskMode step");
            isCustomerNew = orderContext.IsCustomerNew;
            // Existing customers keep their stored mode untouched.
            if (this.isCustomerNew)
            {
                log.LogDebug("New Customer...");
                // A new customer with no Customer object is skipped without error.
                if (orderContext.Customer != null)
                {
                    var tenantConfiguration = await this.tenantLicConfigurationRepository.GetSingle(x => x.TenantId == orderContext.Customer.TenantId);
                    // This assumes a configuration row already exists for the new tenant.
                    tenantConfiguration.OnPremiseMode = GetOnPremiseMaskMode(orderContext);
                    tenantLicConfigurationRepository.Update(tenantConfiguration);
                }
            }
            // The step returns true whether or not anything was updated.
            return true;
        }

        public void Revert()
        {
        }

        /// <summary>
        /// Uses the same rule order as the check in PreActivationValidations but returns enum
        /// values. When no rule matches it throws a FaultException with code CantDetermineMaskMode
        /// instead of returning 0.
        /// </summary>
        private int GetOnPremiseMaskMode(OrderProcessingContext context)
        {
            // A ConnectOnPremise order that has foundations skips this rule, and no later rule
            // checks ConnectOnPremise, so it ends at the throw.
            if (context.TargetEnvironment.Equals("ConnectOnPremise", System.StringComparison.InvariantCultureIgnoreCase) && context.Foundations.Count == 0)
            {
                return (int)OnPremiseMaskMode.LMSOnly;
            }

            if (context.TargetEnvironment.Equals("EnterpriseOnPremise", System.StringComparison.InvariantCultureIgnoreCase) && context.Foundations.Count > 0)
            {
                // Enterprise is checked before workgroup, so foundations of both types give
                // Enterprise. Foundations of neither type fall through to later rules and end at
                // the throw. A null Type throws on ToLower.
                if (context.Foundations.Exists(f => f.Type.ToLower() == "enterprise"))
                {
                    return (int)OnPremiseMaskMode.Enterprise;
                }
                if (context.Foundations.Exists(f => f.Type.ToLower() == "workgroup"))
                {
                    return (int)OnPremiseMaskMode.Workgroup;
                }
            }
            if (context.TargetEnvironment.Equals("EnterpriseOnCloud", System.StringComparison.InvariantCultureIgnoreCase) && context.Foundations.Count > 0)
            {
                // Follows the same precedence as the on-premise rule: enterprise first, then
                // workgroup.
                if (context.Foundations.Exists(f => f.Type.ToLower() == "enterprise"))
                {
                    return (int)OnPremiseMaskMode.O365Enterprise;
                }
                if (context.Foundations.Exists(f => f.Type.ToLower() == "workgroup"))
                {
                    return (int)OnPremiseMaskMode.O365Workgroup;
                }
            }
            // Plain "Connect" matches regardless of foundations.
            if (context.TargetEnvironment.Equals("Connect", System.StringComparison.InvariantCultureIgnoreCase))
            {
                return (int)OnPremiseMaskMode.ConnectOnly;
            }


            else throw new FaultException("Could not determine OnPremiseMaskMode , invalid order xml", new FaultCode("CantDetermineMaskMode"));

        }
    }
}
