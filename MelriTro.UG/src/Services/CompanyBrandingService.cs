/*
 * Looks up the company branding default through the application defaults service and wraps it in a
 * service response. Only the key "CompanyBranding", compared without regard to case, is looked up.
 * Any other key, or a lookup that yields no Result, ends in a UserError response carrying a
 * No_Defaults_Found error.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.UG.Services
{
    public class CompanyBrandingService : ICompanyBrandingService
    {
        private readonly IApplicationDefaultsService applicationDefaultsService;
        private readonly ILogger<ConnectionService> logger;
        private readonly FinxContext finxContext = null;
        public CompanyBrandingService(IApplicationDefaultsService applicationDefaultsService,
            FinxContext finxContext, ILogger<ConnectionService> logger, IEncryption encryption)
        {
            this.applicationDefaultsService = applicationDefaultsService;
            this.finxContext = finxContext;
            this.logger = logger;
        }

        public async Task<ServiceResponse<GetApplicationDefaults>> GetCompanyBrandingTheme(byte enumResourceType, byte enumCategory, Guid tenantId, string key)
        {
            logger.LogDebug(EnumExtensions.GetDescription(EnumLoggingMessage.Enteringlog));
            var response = new ServiceResponse<GetApplicationDefaults>();

            // Only this key is passed on, so the method cannot fetch other defaults.
            if (key.Equals("CompanyBranding", StringComparison.InvariantCultureIgnoreCase))
            {
                var tenantDefaults = await applicationDefaultsService.GetGlobalApplicationDefaultByKey(enumResourceType, enumCategory, tenantId, key);
                // Only a service response that carries a Result is returned as found.
                // The response status is left at its default on this path.
                if (tenantDefaults != null && tenantDefaults.Result != null)
                {
                    // The inner service's Result is passed through unchanged; its status and
                    // errors are not copied.
                    response.Result = tenantDefaults.Result;
                    logger.LogInformation(EnumLoggingMessage.GetValueofApplicationDefaultstarted.GetDescription(), tenantDefaults.Result);
                    return response;
                }
            }

            // Reached for any other key and for a lookup without a Result; the exit debug log is
            // written only on this path.
            response.ResponseStatus = SharedInfra.ResponseStatus.UserError;
            logger.LogError(EnumLoggingMessage.ApplicationDefaultforthegivenkeynotfound.GetDescription());
            response.AddError("No_Defaults_Found", "There are no application defaults for this app");
            logger.LogDebug(EnumExtensions.GetDescription(EnumLoggingMessage.Exitinglog));
            return response;
        }
    }
}
