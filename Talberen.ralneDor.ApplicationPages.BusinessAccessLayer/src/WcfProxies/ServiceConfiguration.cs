/*
 * Builds the binding and endpoint address of each Server Runner service from one server URL.
 * AutoPostService, QueryService and MetaService each call CreateBinding and CreateAddress with
 * their own .svc file name in their base constructor. Each then forwards every contract method
 * unchanged to the WCF Channel. The status and fault-code enums give names to values carried in
 * the service replies.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Talberen.Server.ClientTools.WcfProxies
{
    /// <summary>
    /// Where a Server Runner service is reached: the configured server URL plus the service's
    /// file name, over basic HTTP (HTTPS when the URL is https).
    /// </summary>
    public class ServiceConfiguration
    {
        /// <summary>
        /// The URL is stored as given. CreateBinding allows null, but CreateAddress would throw on
        /// a null URL.
        /// </summary>
        public ServiceConfiguration(string serverUrl)
        {
            ServerUrl = serverUrl;
        }

        public string ServerUrl { get; private set; }

        public Binding CreateBinding()
        {
            // The test ignores case. A URL starting with "HTTPS" or "https" gets transport (TLS)
            // security, while an http URL or null gets none.
            BasicHttpBinding binding = new BasicHttpBinding(ServerUrl != null && ServerUrl.StartsWith("https", StringComparison.OrdinalIgnoreCase) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            // Raised to int.MaxValue in place of WCF's much smaller defaults, so large byte
            // arrays, DataTables and strings in replies are not rejected.
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            return binding;
        }

        public EndpointAddress CreateAddress(string serviceFile)
        {
            // TrimEnd removes every trailing slash, so a URL ending in "/" or "//" still gets
            // exactly one "/" before the file name.
            return new EndpointAddress(ServerUrl.TrimEnd('/') + "/" + serviceFile);
        }
    }

    /// <summary>Status of a run on the Server Runner.</summary>
    public enum StatusCodes
    {
        Pending,
        Success,
        Failure
    }

    /// <summary>Fault codes the Server Runner puts in ServerFault.ErrorCode.</summary>
    public enum RalnedorExceptionServerCodes
    {
        /// <summary>
        /// Explicit numbers, because ServerFault.ErrorCode carries the plain int.
        /// </summary>
        InvalidUsernameOrPassword = 11,
        InitializationParameterMissing = 30,
        ExceptionInRetrivingRunStatus = 32
    }

    /// <summary>
    /// Each method passes its arguments straight to Channel, which ClientBase opens on first use;
    /// faults and communication errors surface as exceptions from these calls.
    /// </summary>
    public class AutoPostService : ClientBase<AutoPostServiceReference.IAutoPostService>, AutoPostServiceReference.IAutoPostService
    {
        /// <summary>
        /// The binding and address are fixed when the client is built, so a later change of
        /// configuration does not affect an existing client.
        /// </summary>
        public AutoPostService(ServiceConfiguration configuration)
            : base(configuration.CreateBinding(), configuration.CreateAddress("AutoPostService.svc")) { }

        public string Validate(AutoPostServiceReference.MultiExecutionParameters parameters) { return Channel.Validate(parameters); }
        public string ExecuteMultiple(AutoPostServiceReference.MultiExecutionParameters parameters) { return Channel.ExecuteMultiple(parameters); }
        public AutoPostServiceReference.ServerRunnerReturn CheckDataPosted(string serverRunnerGuid) { return Channel.CheckDataPosted(serverRunnerGuid); }
    }

    public class QueryService : ClientBase<QueryServiceReference.IQueryService>, QueryServiceReference.IQueryService
    {
        public QueryService(ServiceConfiguration configuration)
            : base(configuration.CreateBinding(), configuration.CreateAddress("QueryService.svc")) { }

        public string ExecuteQuery(QueryServiceReference.ExecuteQueryParameters parameters) { return Channel.ExecuteQuery(parameters); }
        public QueryServiceReference.QueryRunnerReturn CheckDataQueried(string serverRunnerGuid) { return Channel.CheckDataQueried(serverRunnerGuid); }
    }

    public class MetaService : ClientBase<MetaServiceReference.IMetaService>, MetaServiceReference.IMetaService
    {
        public MetaService(ServiceConfiguration configuration)
            : base(configuration.CreateBinding(), configuration.CreateAddress("MetaService.svc")) { }

        /// <summary>
        /// Returns nothing; a failed call shows only as an exception.
        /// </summary>
        public void Ping() { Channel.Ping(); }
        public string GetServerVersion() { return Channel.GetServerVersion(); }
        public MetaServiceReference.PublishedServiceData[] GetPublishedServicesList(MetaServiceReference.GetPublishedServiceData request) { return Channel.GetPublishedServicesList(request); }
        public bool DeletePublishedService(string serviceName, MetaServiceReference.ProductEnum productId, string deletingUser) { return Channel.DeletePublishedService(serviceName, productId, deletingUser); }
        public bool UpdateCacheStatus(string serviceName, bool enableCache, int cacheTimeout) { return Channel.UpdateCacheStatus(serviceName, enableCache, cacheTimeout); }
        public string GetROIData(int fetchSize, MetaServiceReference.ProductEnum productId, Guid sessionId) { return Channel.GetROIData(fetchSize, productId, sessionId); }
        public void DeleteRoiData(MetaServiceReference.ProductEnum productId, Guid sessionId) { Channel.DeleteRoiData(productId, sessionId); }
    }
}
