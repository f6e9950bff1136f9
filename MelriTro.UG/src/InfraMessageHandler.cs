/*
 * Handles infra queue messages. It checks the InfraQueueMsgType property and, for activation
 * messages, reads the tenant, the activation code, the licence admin, the activation code id and
 * the user name from the message properties. It sets the tenant on the FinxContext and then calls
 * ActivationCodeService.ProvisionOnPremiseOrder. The handler returns the Result of that
 * provisioning response as its boolean.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.UG.Services;

namespace MelriTro.UG
{
    /// <summary>
    /// Handles messages of the infra queue by their InfraQueueMsgType. An "Activation" message
    /// (ActivationCodeService.AddActivationInfoToQueue) provisions the on-premise order of its
    /// activation code for the tenant that queued it.
    /// </summary>
    public class InfraMessageHandler : IServiceBusEventReceiver
    {
        private readonly FinxContext finxContext = null;
        private readonly ActivationCodeService activationCodeService = null;
        private readonly ILogger<InfraMessageHandler> logger = null;

        public InfraMessageHandler(FinxContext finxContext, ActivationCodeService activationCodeService, ILogger<InfraMessageHandler> logger)
        {
            this.finxContext = finxContext;
            this.activationCodeService = activationCodeService;
            this.logger = logger;
        }

        public async Task<bool> ReceiveMessageAsync(QueueMessage message)
        {
            object messageType;
            // When the property is missing, messageType stays null and the comparison is skipped.
            // Any type other than Activation is logged at debug level and returns false before the
            // tenant context is touched.
            if (!message.MessageProperties.TryGetValue("InfraQueueMsgType", out messageType)
                || !InfraQueueIssueMessageType.Activation.Equals(Convert.ToString(messageType)))
            {
                logger.LogDebug("Infra message of unknown type: " + messageType);
                return false;
            }

            // Guid.Parse throws FormatException on text that is not a GUID. A malformed activation
            // message therefore ends in an exception, not in false.
            Guid tenantId = Guid.Parse(message.MessageProperties["TenenatID"].ToString());
            // The tenant goes on the injected context before the service call, and it is also
            // passed to the service as text.
            finxContext.TenantId = tenantId;
            var model = new ActivationFulfillmentModel
            {
                ActivationCode = Convert.ToString(message.MessageProperties["ActivationCode"]),
                LicenseAdminId = Guid.Parse(message.MessageProperties["LicenseAdminId"].ToString())
            };
            Guid activationCodeId = Guid.Parse(message.MessageProperties["ActivationCodeID"].ToString());
            var response = await activationCodeService.ProvisionOnPremiseOrder(model, activationCodeId, tenantId.ToString(),
                Convert.ToString(message.MessageProperties["UserName"]));
            return response.Result;
        }
    }
}
