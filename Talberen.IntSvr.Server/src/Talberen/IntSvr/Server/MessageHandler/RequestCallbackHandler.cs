/*
 * Handles incoming queue messages by looking at their property bag. A "CreateSubscription"
 * property makes it create an audit subscription on the service bus for the endpoint it names. A
 * "JobDetail" property is parsed from JSON. Failures are logged and swallowed, and the method
 * reports false to its caller in every case.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra.Models.IS;
using Talberen.IntSvr.Server.Services;

namespace Talberen.IntSvr.Server.MessageHandler
{
    public class RequestCallbackHandler : IServiceBusEventReceiver
    {
        IntegrationServerService _integrationServerService = null;
        Unity.IUnityContainer container = null;
        private readonly ILogger logger = null;
        private IFinxServiceBus service = null;

        public RequestCallbackHandler(IntegrationServerService integrationServerService, Unity.IUnityContainer container, ILogger<RequestCallbackHandler> log, IFinxServiceBus servicebus)
        {
            _integrationServerService = integrationServerService;
            this.container = container;
            logger = log;
            service = servicebus;
        }

        public async Task<bool> ReceiveMessageAsync(QueueMessage message)
        {
            var result = false;

            try
            {
                // The subscription key is checked first, so a message that carries both keys only
                // gets the subscription.
                if (message.MessageProperties.ContainsKey("CreateSubscription"))
                {
                    var endpoint = message.MessageProperties["CreateSubscription"].ToString();
                    // The endpoint is the property value's string form, and the second argument is
                    // passed as null.
                    service.CreateSubscription(MelriTro.QMS.QueueContracts.MessageType.Audit, null, endpoint);
                }
                else if (message.MessageProperties.ContainsKey("JobDetail"))
                {
                    // Malformed JSON makes the deserializer throw, and the catch below handles it.
                    var jobDetail = JsonConvert.DeserializeObject<JobDetail>(message.MessageProperties["JobDetail"].ToString());
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so one bad message does not stop the receiver.
                logger.LogError("Exception occurred in RequestCallbackHandler (Create Subscription and JobDetail): " + ex.Message + "with Stacktrace : " + ex.StackTrace);
            }
            // Nothing assigns result after its initial false.
            return result;
        }
    }
}
