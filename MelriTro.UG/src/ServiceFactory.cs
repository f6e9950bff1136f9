using System;
using System.ServiceModel;

namespace MelriTro.UG
{
    /// <summary>
    /// Builds WCF client channels to a service at serviceURL + serviceName (for example the Connect
    /// licence server's ConnectionService.svc), over basic HTTP, with transport security for https.
    /// </summary>
    public class ServiceFactory : IServiceFactory
    {
        public ChannelFactory<T> GetChannelFactory<T>(string serviceURL, string serviceName)
        {
            var address = new Uri(new Uri(serviceURL.EndsWith("/") ? serviceURL : serviceURL + "/"), serviceName);
            var binding = new BasicHttpBinding(address.Scheme == Uri.UriSchemeHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            return new ChannelFactory<T>(binding, new EndpointAddress(address));
        }

        public T GetChannel<T>(ChannelFactory<T> channelFactory)
        {
            return channelFactory.CreateChannel();
        }
    }
}
