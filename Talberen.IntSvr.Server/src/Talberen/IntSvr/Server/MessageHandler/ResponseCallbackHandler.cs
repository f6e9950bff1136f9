/*
 * Receives response-queue messages for the integration server. The constructor stores the injected
 * service, but ReceiveMessageAsync does not use it.
 */
using System.Threading.Tasks;
using MelriTro.QMS.QueueContracts;
using Talberen.IntSvr.Server.Services;

namespace Talberen.IntSvr.Server.MessageHandler
{
    public class ResponseCallbackHandler : IServiceBusEventReceiver
    {
        IntegrationServerService _integrationServerService = null;

        public ResponseCallbackHandler(IntegrationServerService integrationServerService)
        {
            _integrationServerService = integrationServerService;
        }

        public Task<bool> ReceiveMessageAsync(QueueMessage message)
        {
            return null;
        }
    }
}
