/*
 * Gathers the settings for publishing a service: server configuration, service name and
 * description, overwrite and async options, usage level id, and file content as raw bytes. It also
 * has a caching switch with a timeout whose unit is not fixed here. Its FileInfo is a byte array,
 * unlike the string FileInfo in ICentralTaskData.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface IPublishInfo
    {
        ICentralServerConfiguration SapServerInfo { get; set; }

        string ServiceName { get; set; }

        string SystemPostUserName { get; set; }

        string ServiceDescription { get; set; }

        string ShuttleFileName { get; set; }

        bool GUIDependency { get; set; }

        bool CacheEnabled { get; set; }

        int CacheTimeOut { get; set; }

        bool OverwriteWebservice { get; set; }

        bool GenerateAsync { get; set; }

        string ERPObject { get; set; }

        string ScriptUrl { get; set; }

        string ProductType { get; set; }

        int SystemUsageLevelID { get; set; }

        bool CanValidate { get; set; }

        byte[] FileInfo { get; set; }

        string ScriptProps { get; set; }
    }
}
