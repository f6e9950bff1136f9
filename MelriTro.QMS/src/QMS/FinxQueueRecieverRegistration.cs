/*
 * Maps IQueueService to FinxQueueReciever in a Unity container.
 */
using Unity;
using MelriTro.QMS.QueueContracts;
namespace MelriTro.QMS
{
    public class FinxQueueRecieverRegistration
    {
        public static void RegisterServices<T>(IUnityContainer container) where T : QueueMessage
        {
            container.RegisterType<IQueueService, FinxQueueReciever>();
        }
    }
}
