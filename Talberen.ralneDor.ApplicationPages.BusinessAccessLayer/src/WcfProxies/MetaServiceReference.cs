/*
 * WCF contract for a meta service. It can ping the server, read the server version, and list
 * published services by a request object. It can also delete one published service and change its
 * caching. Finally, it can fetch and delete ROI data, which is keyed by product and session id.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Talberen.Server.ClientTools.WcfProxies.MetaServiceReference
{
    [ServiceContract]
    public interface IMetaService
    {
        [OperationContract] void Ping();
        [OperationContract] string GetServerVersion();
        [OperationContract] PublishedServiceData[] GetPublishedServicesList(GetPublishedServiceData request);
        /// <summary>
        /// The call reports its outcome as a bool, and the deleting user is passed as a string.
        /// </summary>
        [OperationContract] bool DeletePublishedService(string serviceName, ProductEnum productId, string deletingUser);
        [OperationContract] bool UpdateCacheStatus(string serviceName, bool enableCache, int cacheTimeout);
        /// <summary>
        /// Returns the data as one string, with fetchSize passed as given.
        /// </summary>
        [OperationContract] string GetROIData(int fetchSize, ProductEnum productId, Guid sessionId);
        [OperationContract] void DeleteRoiData(ProductEnum productId, Guid sessionId);
    }

    /// <summary>Server Runner products.</summary>
    public enum ProductEnum
    {
        /// <summary>
        /// The data contract serializer sends plain enums by member name. Renaming or removing a
        /// member changes or breaks what client and server exchange.
        /// </summary>
        TransactionServer,
        QueryServer,
        DataMaint,
        Developer
    }

    /// <summary>
    /// Request object of GetPublishedServicesList.
    /// </summary>
    [DataContract]
    public class GetPublishedServiceData
    {
        [DataMember] public string CentralUrl { get; set; }
        [DataMember] public string CreatedUser { get; set; }
        [DataMember] public ProductEnum ProductId { get; set; }
        [DataMember] public string ServiceName { get; set; }
    }

    /// <summary>One published web service, shown in the Server Runner web services grids.</summary>
    [DataContract]
    public class PublishedServiceData
    {
        [DataMember] public string ServiceName { get; set; }
        [DataMember] public ProductEnum ProductID { get; set; }
        [DataMember] public string ServicePublisher { get; set; }
        [DataMember] public bool CachingEnabled { get; set; }
        [DataMember] public int CacheTimeout { get; set; }
    }
}
