/*
 * Declares async reads of the incoming and outgoing mail configurations for a tenant, each wrapped
 * in ServiceResponse.
 */
#region
using System;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public interface IEmailSettingStore
    {
        Task<ServiceResponse<IncomingMailConfigurations>> GetIncomingEmailSettings(Guid TenantId);
        Task<ServiceResponse<OutgoingMailConfigurations>> GetOutgoingEmailSettings(Guid TenantId);
    }
}
