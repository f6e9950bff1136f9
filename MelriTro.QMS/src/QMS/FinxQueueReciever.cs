/*
 * Receives queued messages as the WCF service behind the hosts that FinxServiceBus opens. For each
 * call it reads MSMQ delivery data from the current operation context and resolves the shared
 * service bus and a receiver registered under the message type's name. Unless the message carries
 * both a delivery failure and a delivery status, it hands the message to that receiver and waits
 * for the result. Any exception is logged and rethrown.
 */
using Microsoft.Extensions.Logging;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Unity;
using Unity.Resolution;
using MelriTro.QMS.QueueContracts;
namespace MelriTro.QMS
{
    /// <summary>
    /// AddressFilterMode.Any accepts messages whatever their To address, since hosts are opened
    /// with endpoints that may differ from the local base address.
    /// </summary>
    [ServiceBehavior(AddressFilterMode = AddressFilterMode.Any)]
    public class FinxQueueReciever : IQueueService
    {
        private readonly ILogger<FinxQueueReciever> Logger;
        private readonly IUnityContainer container = null;

        /// <summary>
        /// Unity uses this constructor when the service host builds an instance, supplying the
        /// container itself and the logger.
        /// </summary>
        [InjectionConstructor]
        public FinxQueueReciever(IUnityContainer container, ILogger<FinxQueueReciever> logger)
        {
            Logger = logger;
            this.container = container;
        }

        public void QueueListener(MessageType messageType, QueueMessage exchangeData)
        {
            try
            {
                Logger.LogDebug(string.Format("Receive message of type : {0}", messageType));

                // FinxQueueSender adds the MessageId entry before sending; without it the
                // dictionary indexer throws, and the catch below logs and rethrows.
                Logger.LogDebug("about to process received message with id : " + exchangeData.MessageProperties["MessageId"]);
                MsmqMessageProperty msmqMessageProperty = OperationContext.Current.IncomingMessageProperties["MsmqMessageProperty"] as MsmqMessageProperty;

                IFinxServiceBus finxServiceBus = container.Resolve<IFinxServiceBus>();
                Logger.LogDebug("Service bus resolved from container");
                // The registration name is the enum name, so MessageType.Worker resolves the
                // IServiceBusEventReceiver registered as "Worker".
                IServiceBusEventReceiver serviceReceiver = container.Resolve<IServiceBusEventReceiver>(messageType.ToString());
                Logger.LogDebug("ServiceReceiver resolved from container");
                // A message counts as dead only when both DeliveryFailure and DeliveryStatus have
                // values; if either is missing it is processed.
                if (!msmqMessageProperty.DeliveryFailure.HasValue || !msmqMessageProperty.DeliveryStatus.HasValue)
                {

                    if (!finxServiceBus.IsServiceOpen(messageType, Environment.MachineName))
                    {
                        Logger.LogDebug("Host_Not_Open", "Host is not open");
                    }

                    if (serviceReceiver != null)
                    {
                        // Blocks the one-way WCF call until the asynchronous receiver finishes, so
                        // its exceptions surface here and reach the catch.
                        bool response = Task.Run(async () => await serviceReceiver.ReceiveMessageAsync(exchangeData)).Result;
                    }
                }
                else
                {
                    Logger.LogDebug(string.Format("Dead message received of message type: {0}", messageType));
                }
            }
            catch (Exception Ex)
            {
                Logger.LogDebug("Exception occured in receiving the message", Ex.Message);
                throw;
            }
        }
    }
}
