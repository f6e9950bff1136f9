/*
 * Declares one async read of a company branding theme, addressed by resource-type and category
 * bytes, tenant and key.
 */
#region
using System;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public interface ICompanyBrandingService
    {
        Task<ServiceResponse<GetApplicationDefaults>> GetCompanyBrandingTheme(byte enumResourceType, byte enumCategory, Guid tenantId, string key);
    }
}
