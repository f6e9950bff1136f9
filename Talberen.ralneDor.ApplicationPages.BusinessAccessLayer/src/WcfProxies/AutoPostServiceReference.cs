/*
 * WCF service and data contracts for an auto-post service. Validate and ExecuteMultiple each take
 * one MultiExecutionParameters, which carries scripts, each with its data source as raw bytes,
 * plus run settings; both return a string. CheckDataPosted takes a string and returns the status,
 * error text, a DataTable and data-source bytes.
 */
using System.Data;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Talberen.Server.ClientTools.WcfProxies.AutoPostServiceReference
{
    [ServiceContract]
    public interface IAutoPostService
    {
        /// <summary>
        /// Declaring ServerFault lets the client catch FaultException&lt;ServerFault&gt; and read
        /// ErrorCode and DetailedError from its Detail.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServerFault))]
        string Validate(MultiExecutionParameters parameters);

        [OperationContract, FaultContract(typeof(ServerFault))]
        string ExecuteMultiple(MultiExecutionParameters parameters);

        [OperationContract, FaultContract(typeof(ServerFault))]
        ServerRunnerReturn CheckDataPosted(string serverRunnerGuid);
    }

    /// <summary>
    /// ErrorCode holds values such as those in RalnedorExceptionServerCodes.
    /// </summary>
    [DataContract]
    public class ServerFault
    {
        [DataMember] public int ErrorCode { get; set; }
        [DataMember] public string DetailedError { get; set; }
    }

    [DataContract]
    public class ScriptInfo
    {
        [DataMember] public string ScriptName { get; set; }
        /// <summary>
        /// Files travel whole inside the message as byte arrays, which is why CreateBinding raises
        /// the message and array size limits.
        /// </summary>
        [DataMember] public byte[] ScriptStream { get; set; }
        [DataMember] public string DataSourceName { get; set; }
        [DataMember] public byte[] DataSourceStream { get; set; }
        [DataMember] public string SheetName { get; set; }
    }

    [DataContract]
    public class MultiExecutionParameters
    {
        [DataMember] public string CallBackWebServiceUrl { get; set; }
        [DataMember] public ScriptInfo[] TransactionScripts { get; set; }
        [DataMember] public int TransactionsPerRun { get; set; }
        [DataMember] public string SAPConnectionString { get; set; }
    }

    [DataContract]
    public class ServerRunnerReturn
    {
        /// <summary>
        /// One of Pending, Success or Failure.
        /// </summary>
        [DataMember] public StatusCodes StatusCode { get; set; }
        [DataMember] public string ErrorMessage { get; set; }
        [DataMember] public DataTable RoiDetails { get; set; }
        [DataMember] public byte[] DataSource { get; set; }
    }
}
