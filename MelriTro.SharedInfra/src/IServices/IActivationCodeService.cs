/*
 * Declares the activation-code operations: saving a code, listing codes, checking whether a code
 * is allowed or valid online, queueing activation info, recording progress with an
 * ActivationProcessState, and provisioning an on-premise order. Most results come wrapped in
 * ServiceResponse, and tenant IDs are Guid values except in ProvisionOnPremiseOrder, which takes a
 * string.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.IServices
{
    public interface IActivationCodeService
    {
        Task<ServiceResponse<ActivationCode>> SaveActivationCode(ActivationFulfillmentModel activationFulfillmentModel, Guid LoggedInUserId, Guid tenantID);

        ServiceResponse<IQueryable<GetActivationCodeModel>> GetActivationCodes();

        ServiceResponse<bool> CheckIfActivationCodeAllowed(string code, Guid TenantId);

        ServiceResponse<bool> AddActivationInfoToQueue(ActivationFulfillmentModel activationCode, Guid activationCodeID, string loggedInUserName, Guid TenantId);

        /// <summary>
        /// Returns a plain Task with no response wrapper; the state is one of the byte values 1 to
        /// 17, such as Created 1 or Completed 9.
        /// </summary>
        Task UpdateActivationProcessState(ActivationCode activationCode, ActivationProcessState state);

        ServiceResponse<bool> CheckOnlineValidityOfActivationCode(string ActivationCode);

        Task<ServiceResponse<bool>> ProvisionOnPremiseOrder(ActivationFulfillmentModel model, Guid activationCodeID, string tenantID, string userName);

    }
}
