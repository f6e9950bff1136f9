/*
 * Contract for sending a typed queue message to a configured or explicit endpoint.
 */
namespace MelriTro.QMS.QueueContracts
{   
    public interface IFinxQueueSender<T> where T : QueueMessage
    {
        void Send(MessageType messageType, T message);
        void Send(MessageType messageType, string endpoint, T message);
    }
}
