/*
 * Defines plain data classes for task status updates, script publishing, execution requests and
 * SAP logon details, with no behaviour beyond constructors that preset defaults. A publish request
 * pairs a list of script blobs with ServerPublishProperties, and a PublishResponseEntity returns a
 * service id and URL. Execution requests come in as ExecutionEntity, jobs are described by
 * JobDetail, and connection settings are grouped under LogonInformation. Constructors that create
 * nested objects let callers set deep properties straight away without null checks. Any property
 * not preset starts as null, zero, false, DateTime.MinValue or Guid.Empty.
 */
using System;
using System.Collections.Generic;
using System.Web;
using MelriTro.FR.Constant;
using System.Xml.Linq;
using System.ComponentModel.DataAnnotations;
using System.Collections.Concurrent;

namespace MelriTro.SharedInfra.Models.IS
{
    #region  task status update

    /// <summary>
    /// Carries a job status for the job named by JobID and WorkerId, plus a name-to-value map of
    /// run results.
    /// </summary>
    public class UpdateServerTaskData
    {

        public EnumJobStatus JobStatus { get; set; }
        public string WorkerId { get; set; }
        public Guid JobID { get; set; }
        /// <summary>
        /// The backing field starts as an empty dictionary, so results can be added to RunResult
        /// without a null check unless a caller assigns null through the setter.
        /// </summary>
        Dictionary<string, object> runResult = new Dictionary<string, object>();
        public Dictionary<string, object> RunResult { get => runResult; set => runResult = value; }

    }

    public class F4Data
    {
        XDocument runData { get; set; }
    }


    #endregion



#region Build as service

    /// <summary>
    /// Pairs a script's raw bytes with its name and type; ScriptProps is not created here, so it is
    /// null until set.
    /// </summary>
    public class ServerScriptEntity
    {
        public Byte[] ScriptBlob { get; set; }
        public ScriptProps ScriptProps { get; set; }
    }
    public class ScriptProps
    {
        public string ScriptName { get; set; }
        public string ScriptType { get; set; }
    }

    public class PublishRequestEntity
    {

        /// <summary>
        /// Presets both members so scripts can be added and properties set at once; through the
        /// ServerPublishProperties constructor, ServiceName and ServiceDescription then start as
        /// empty strings.
        /// </summary>
        public PublishRequestEntity()
        {
            this.PublishProperties = new ServerPublishProperties();
            Scripts = new List<ServerScriptEntity>();
        }
        public List<ServerScriptEntity> Scripts { get; set; }
        public ServerPublishProperties PublishProperties { get; set; }

    }

    /// <summary>
    /// ServiceId stays Guid.Empty and PublishUrl stays null until a caller fills them in, since the
    /// constructor sets nothing.
    /// </summary>
    public class PublishResponseEntity
    {

        public PublishResponseEntity()
        {
        }
        public Guid ServiceId { get; set; }
        public string PublishUrl { get; set; }
    } 	


    public class PublishDetails
    {
        /// <summary>
        /// Only these five strings are preset to empty; ConnectionName and ScriptUrl stay null, and
        /// the int and bool fields keep zero and false.
        /// </summary>
        public PublishDetails()
        {
			EpLogonUsing = string.Empty;
			SAPServer = string.Empty;
			SAPClient = string.Empty;
			
			ErpObjects = string.Empty;
			SiteIdentifier = string.Empty;
        }
        public string ConnectionName { get; set; }
        public int SSOType { get; set; }
        public string EpLogonUsing { get; set; }
        public string SAPServer { get; set; }
        public string SAPClient { get; set; }
        public bool ValidationOn { get; set; }
        public int GUIDependency { get; set; }
        public string ScriptUrl { get; set; }
        public string ErpObjects { get; set; }
        public int SystemUsageLevelId { get; set; }
        public string SiteIdentifier { get; set; }
        public bool IsAsync { get; set; }
        public bool PublishOffline { get; set; }
    }



	/// <summary>
	/// Unlike PublishProperties, this carries SolutionId and PublishOffline directly instead of
	/// nesting a PublishDetails.
	/// </summary>
	public class ServerPublishProperties
    {
        /// <summary>
        /// Only ServiceName and ServiceDescription are preset to empty; ConnectionName and
        /// SystemPostUser stay null.
        /// </summary>
        public ServerPublishProperties()
        {
            ServiceName = string.Empty;
            ServiceDescription = string.Empty;

        }

        public Guid SolutionId { get; set; }
        public bool IsAsync { get; set; }
        public bool ValidationOn { get; set; }
        public string ConnectionName { get; set; }
        public string ServiceName { get; set; }
        public string ServiceDescription { get; set; }
        public string SystemPostUser { get; set; }
        public bool EnableCache { get; set; }
        public bool IsOverwrite { get; set; }
        public ProductType ProductType { get; set; }
        public bool PublishOffline { get; set; }
    }

    public class PublishProperties
    {
        /// <summary>
        /// Also creates a PublishDetails, whose own constructor empties five more strings, so
        /// details can be filled in right away.
        /// </summary>
        public PublishProperties()
        {
            ServiceName = string.Empty;
            ServiceDescription = string.Empty;
            PublishDetails = new PublishDetails();
        }
        /// <summary>
        /// IsAsync, ValidationOn and ConnectionName also exist on the nested PublishDetails; the
        /// two copies are separate, and setting one does not change the other.
        /// </summary>
        public bool IsAsync { get; set; }
        public bool ValidationOn { get; set; }
        public string ConnectionName { get; set; }
        public string ServiceName { get; set; }
        public string ServiceDescription { get; set; }
        public string SystemPostUser { get; set; }
        public bool EnableCache { get; set; }
        public bool IsOverwrite { get; set; }
        public ProductType ProductType { get; set; }
        public PublishDetails PublishDetails { get; set; }
    }

    /// <summary>
    /// Holds three XML documents; the constructor does nothing, so each is null until assigned.
    /// </summary>
    public class ServerFormsResult
    {
        public ServerFormsResult()
        {

        }

        public XDocument OperationsInfo { get; set; }
        public XDocument ResponseResult { get; set; }
        public XDocument WsdlContents { get; set; }

    }
    #endregion

    #region Execution Entities

    /// <summary>
    /// RunParameter, LanguageData, SAPCreds and QueryParameter are typed object, so they accept a
    /// value of any type and readers must check or convert what they get.
    /// </summary>
    public class ExecutionEntity
    {
        public object RunParameter { get; set; }
        public bool Validate { get; set; }
        public object LanguageData { get; set; }

        public Guid ServiceId { get; set; }

        public string ServiceName { get; set; }

        public Guid UserId { get; set; }
        /// <summary>
        /// Not typed as the SAPCreds class, so the compiler does not require that shape here.
        /// </summary>
        public object SAPCreds { get; set; }

        public object QueryParameter { get; set; }
    }


    public class SAPCreds
    {
        public string SAPUser { get; set; }
        public string SAPPassword { get; set; }
    }

    public class LanguageDetails
    {
        public string SAPLanguage { get; set; }
    }


    /// <summary>
    /// The three DataFile Guids are nullable so a job with no data file can leave them null, while
    /// SolutionId and SolutionLibraryId fall back to Guid.Empty.
    /// </summary>
    public class JobDetail
    {
        public Guid Id { get; set; }
        public Guid RunnerId { get; set; }
        public string RunnerFullName { get; set; }
        public string SapConnectionName { get; set; }
        public string RunInfoXML { get; set; }
        public JobType JobType { get; set; }
        public ProductType ProductType { get; set; }
        public Guid SolutionId { get; set; }
        public Guid SolutionLibraryId { get; set; }
        public Guid? DataFileId { get; set; }
        public Guid? DataFileSolutionId { get; set; }
        public Guid? DataFileLibraryId { get; set; }
        public string ScriptFileName { get; set; }
        public string DataFileName { get; set; }
        public Guid? DestinationStoreRefID { get; set; }
        /// <summary>
        /// Not initialised, so this is null until a caller assigns a dictionary.
        /// </summary>
        public Dictionary<string, object> RunProperties { get; set; }

        public string SolutionType { get; set; }
        public bool Validate { get; set; }

    }
    /// <summary>
    /// LogonInformation is not created here and is null until set, though one built with its own
    /// constructor arrives with all nested parts present.
    /// </summary>
    public class ExecutionData
    {
        public LogonInformation LogonInformation { get; set; }
        public string RunInfoXml { get; set; }
        public string AuthorizationFieldData { get; set; }
    }
    public class PolicyData
    {

        public string Policies { get; set; }
        public string ActionData { get; set; }

    }

    #endregion

    #region Execution Infra

    public class RunData
    {
        XDocument runData { get; set; }
    }


    public class LogonInformation
    {
        /// <summary>
        /// Builds the full nested graph so a caller can write, for example,
        /// info.SapServerInformation.SSODetails.EpUrl at once; SSODetails can only be attached
        /// after SapServerInformation exists, hence this order.
        /// </summary>
        public LogonInformation()
        {
            SapServerInformation = new SapServerInformation();
            SapServerInformation.SSODetails = new SSODetails();
            ServerCredentials = new ServerCredentials();
            WindowCreds = new WindowCreds();
        }
        public SapServerInformation SapServerInformation { get; set; }
        public ServerCredentials ServerCredentials { get; set; }
        public WindowCreds WindowCreds { get; set; }
    }
    /// <summary>
    /// SystemNo and MessageServerPort are strings, so nothing here checks their format or range;
    /// SSODetails is null when this class is created directly rather than through LogonInformation.
    /// </summary>
    public class SapServerInformation
    {
        public string SAPLogonLanguage { get; set; }
        public string SystemNo { get; set; }
        public string ApplicationServerHost { get; set; }
        public string Client { get; set; }
        public string MsgLogonGroup { get; set; }
        public string MessageServerHost { get; set; }
        public string MessageServerPort { get; set; }

        public int SSOType { get; set; }
        public string SystemName { get; set; }
        public string SNCLibPath { get; set; }

        public SSODetails SSODetails { get; set; }

    }

    /// <summary>
    /// Every member is a string and none is preset, so all start as null.
    /// </summary>
    public class SSODetails
    {
        public string SNCMyName { get; set; }

        public string SNCPartnerName { get; set; }
        public string SNCQOP { get; set; }
        public string SNCWithUserPassword { get; set; }
        public string EpUrl { get; set; }
        public string EpLogonUsing { get; set; }

        public string SMURL { get; set; }
        public string Partner { get; set; }
        public string SystemUser { get; set; }
    }

    public class ServerCredentials
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class WindowCreds
    {
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

   
    #endregion


    /// <summary>
    /// LastUpdatedTime and StartTime are non-nullable, so an unset time reads as DateTime.MinValue
    /// rather than null.
    /// </summary>
    public class TaskInfo
    {
        /// <summary>
        /// Gets or sets the execution ID.
        /// </summary>
        /// <value>
        /// The execution ID.
        /// </value>
        public Guid ExecutionID { get; set; }
        /// <summary>
        /// Gets or sets the scripts.
        /// </summary>
        /// <value>
        /// The scripts.
        /// </value>
        public string Scripts { get; set; }
        /// <summary>
        /// Gets or sets the data files.
        /// </summary>
        /// <value>
        /// The data files.
        /// </value>
        public string DataFiles { get; set; }

        /// <summary>
        /// Gets or sets the type of the execute.
        /// </summary>
        /// <value>
        /// The type of the execute.
        /// </value>
        public string ExecuteType { get; set; }
        /// <summary>
        /// Gets or sets the current status.
        /// </summary>
        /// <value>
        /// The current status.
        /// </value>
        public string CurrentStatus { get; set; }
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string UserName { get; set; }
        /// <summary>
        /// Gets or sets the name of the worker.
        /// </summary>
        /// <value>
        /// The name of the worker.
        /// </value>
        public string WorkerName { get; set; }
        /// <summary>
        /// Gets or sets the last updated message.
        /// </summary>
        /// <value>
        /// The last updated message.
        /// </value>
        public string LastUpdatedMessage { get; set; }
        /// <summary>
        /// Gets or sets the last updated time.
        /// </summary>
        /// <value>
        /// The last updated time.
        /// </value>
        public DateTime LastUpdatedTime { get; set; }
        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>
        /// The start time.
        /// </value>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Gets or sets the type of the solution.
        /// </summary>
        /// <value>
        /// The type of the solution.
        /// </value>
        public string SolutionType { get; set; }
        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        public string Action  { get; set; }
   }


}
