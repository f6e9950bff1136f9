/*
 * Creates WCF channel factories from a URL and a name, then creates typed channels from them.
 */
using System.ServiceModel;

namespace MelriTro.UG
{
    public interface IServiceFactory
    {
        ChannelFactory<T> GetChannelFactory<T>(string serviceURL, string serviceName);
        T GetChannel<T>(ChannelFactory<T> channelFactory);
    }
}
