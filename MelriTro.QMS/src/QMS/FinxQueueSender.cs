/*
 * Sends a typed queue message to an MSMQ endpoint through a one-way WCF call. One Send overload
 * looks the endpoint up in system configuration, category "Queue" with the message type's name as
 * key, and the other takes it directly; both go to SendMessage. SendMessage stamps a new MessageId
 * into the message properties, which the receiver reads, builds an unsecured NetMsmqBinding client
 * and calls QueueListener. Failures are logged with the message id and rethrown.
 */
using Microsoft.Extensions.Logging;
using System;
using System.ServiceModel;
using MelriTro.DAL;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;

namespace MelriTro.QMS
{
    public class FinxQueueSender<T> : IFinxQueueSender<T> where T : QueueMessage
    {
        private readonly ILogger<FinxQueueSender<T>> Logger;
        private ISystemConfigurationRepository systemConfigurationRepository;
        public FinxQueueSender(ILogger<FinxQueueSender<T>> logger, ISystemConfigurationRepository systemConfigurationRepository)
        {
            Logger = logger;
            this.systemConfigurationRepository = systemConfigurationRepository;
        }
        public void Send(MessageType messageType, T message)
        {
            // An empty string comes back when no configuration row exists; building the address
            // from it then fails inside SendMessage's try and is rethrown.
            string endpoint = MelriTro.QMS.UtilityFunctions.GetEndpoint(systemConfigurationRepository, messageType);
            SendMessage(messageType, endpoint, message);
        }
        public void Send(MessageType messageType, string endpoint, T message)
        {
            SendMessage(messageType, endpoint, message);
        }

        private void SendMessage(MessageType messageType, string endpoint, T message)
        {
            Guid messageId = Guid.NewGuid();
            try
            {
                Logger.LogDebug("Sending message of type: " + messageType.ToString());
                Logger.LogDebug(string.Format("about to send message with id : {0}", messageId));
                // Dictionary.Add throws if MessageId is already present, so sending the same
                // message instance twice fails here and is logged and rethrown.
                message.MessageProperties.Add("MessageId", messageId);
                Logger.LogDebug(string.Format("Endpoint for message : {0} is : {1}", messageType, endpoint));
                // Security mode None matches the binding FinxServiceBus.OpenHost uses on the
                // receiving side.
                NetMsmqBinding messageQueueBinding = new NetMsmqBinding(NetMsmqSecurityMode.None);
                QueueServiceClient client = null;
                client = new QueueServiceClient(messageQueueBinding, new EndpointAddress(endpoint));
                client.QueueListener(messageType, message);
                Logger.LogDebug(string.Format("Message was sent successfully MessageType : {0}", messageType));

            }
            catch (FinxException fe)
            {
                Logger.LogError(string.Format("{0} .Error in sending message type: {1}, message Id :{2}", "Error_In_Sending_Message", messageType, messageId));
                Logger.LogError(fe, string.Format("Error occured while sending the message of type : {0}", messageType));
                throw;
            }
            catch (Exception Ex)
            {
                Logger.LogError(string.Format("{0} .Error in sending message type: {1}, message Id :{2}", "Error_In_Sending_Message", messageType, messageId));
                Logger.LogError(Ex, string.Format("Error occured while sending the message of type : {0}", messageType));
                throw;
            }
        }
    }
}
