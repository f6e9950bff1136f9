/*
 * Maps IFinxQueueSender<T> to FinxQueueSender<T>; needed once for each message type T used.
 */
using Unity;
using MelriTro.QMS.QueueContracts;
namespace MelriTro.QMS
{
    public class FinxQueueSenderRegistration
    {
        public static void RegisterServices<T>(IUnityContainer container) where T : QueueMessage
        {
            container.RegisterType<IFinxQueueSender<T>, FinxQueueSender<T>>();
        }
    }
}
