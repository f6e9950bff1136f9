/*
 * Handles received messages; FinxQueueReciever resolves one by message-type name.
 */
using System.Threading.Tasks;

namespace MelriTro.QMS.QueueContracts
{
    public interface IServiceBusEventReceiver
    {
        Task<bool> ReceiveMessageAsync(QueueMessage message);
    }
}
