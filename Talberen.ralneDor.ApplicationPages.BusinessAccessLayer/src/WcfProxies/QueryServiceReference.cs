/*
 * WCF service and data contracts for a query service. ExecuteQuery takes one
 * ExecuteQueryParameters bundle and returns a string. That bundle holds query scripts with their
 * data sources as bytes, input files, authorization fields, user credentials, a connection string
 * and two flags. CheckDataQueried takes a string and returns the status, error text, result rows
 * as an object array, and data-source bytes. The fault type here is declared separately from the
 * auto-post one.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Talberen.Server.ClientTools.WcfProxies.QueryServiceReference
{
    [ServiceContract]
    public interface IQueryService
    {
        /// <summary>
        /// Declaring ServerFault lets the client catch FaultException&lt;ServerFault&gt; and read
        /// its ErrorCode and DetailedError.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServerFault))]
        string ExecuteQuery(ExecuteQueryParameters parameters);

        [OperationContract, FaultContract(typeof(ServerFault))]
        QueryRunnerReturn CheckDataQueried(string serverRunnerGuid);
    }

    /// <summary>
    /// Same shape as the auto-post ServerFault but a separate class. Its default data contract
    /// namespace comes from this CLR namespace, so the two are distinct contracts.
    /// </summary>
    [DataContract]
    public class ServerFault
    {
        [DataMember] public int ErrorCode { get; set; }
        [DataMember] public string DetailedError { get; set; }
    }

    [DataContract]
    public class QueryScriptInfo
    {
        [DataMember] public string QueryScriptName { get; set; }
        /// <summary>
        /// Script and data source are sent whole as bytes, so the raised binding limits apply to
        /// their size.
        /// </summary>
        [DataMember] public byte[] QueryScript { get; set; }
        [DataMember] public string DatasourceName { get; set; }
        [DataMember] public byte[] Datasource { get; set; }
        [DataMember] public int MaxRecordsToExtract { get; set; }
        [DataMember] public int QueryTimeOut { get; set; }
    }

    [DataContract]
    public class QueryInputParameters
    {
        /// <summary>
        /// Pairs a file name with its content bytes, one entry per input file.
        /// </summary>
        [DataMember] public string InputFileName { get; set; }
        [DataMember] public byte[] InputFile { get; set; }
    }

    [DataContract]
    public class QueryAuthorizationField
    {
        /// <summary>
        /// Five string fields that travel together as one entry in AuthorizationFields.
        /// </summary>
        [DataMember] public string AuthorizationText { get; set; }
        [DataMember] public string FieldName { get; set; }
        [DataMember] public string FieldText { get; set; }
        [DataMember] public string ObjectName { get; set; }
        [DataMember] public string TableName { get; set; }
    }

    [DataContract]
    public class UserCredentials
    {
        /// <summary>
        /// Carried as plain strings inside the request body.
        /// </summary>
        [DataMember] public string UserName { get; set; }
        [DataMember] public string Password { get; set; }
    }

    [DataContract]
    public class ExecuteQueryParameters
    {
        [DataMember] public string CallBackWebServiceUrl { get; set; }
        [DataMember] public string RunInfoXML { get; set; }
        [DataMember] public string SapConnectionString { get; set; }
        [DataMember] public bool EnableAdaptiveQueryThrottling { get; set; }
        [DataMember] public bool AllowUserToManageStringPadding { get; set; }
        /// <summary>
        /// Each array element is a whole item; a null array is serialized as nil.
        /// </summary>
        [DataMember] public QueryScriptInfo[] QueryScripts { get; set; }
        [DataMember] public QueryInputParameters[] InputFiles { get; set; }
        [DataMember] public QueryAuthorizationField[] AuthorizationFields { get; set; }
        [DataMember] public UserCredentials UserCredentials { get; set; }
    }

    [DataContract]
    public class QueryRunnerReturn
    {
        /// <summary>
        /// One of Pending, Success or Failure.
        /// </summary>
        [DataMember] public StatusCodes StatusCode { get; set; }
        [DataMember] public string ErrorMessage { get; set; }
        /// <summary>
        /// Elements are typed as object, so each runtime value must be of a type the data contract
        /// serializer already knows, such as a primitive, to be read back.
        /// </summary>
        [DataMember] public object[] RoiData { get; set; }
        [DataMember] public byte[] DataSource { get; set; }
    }
}
