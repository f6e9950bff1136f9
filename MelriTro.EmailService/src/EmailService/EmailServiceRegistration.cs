/*
 * Maps IEmailService to EmailService in a Unity container, so resolving the interface builds
 * EmailService with its constructor dependencies injected.
 */
using Unity;
using MelriTro.DAL;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
namespace MelriTro.EmailService
{
    public static class EmailServiceRegistration
    {
        public static void RegisterServices(IUnityContainer container)
        {
            container.RegisterType<IEmailService, EmailService>();
        }
    }
}
