/*
 * Holds the data carriers that take a job through the worker: JobDetail with its ScriptInfo and
 * DataSourceInfo says what to run and where results go, JobResult holds an outcome, and
 * JobBackupData and BackUpSoucre describe the progress backup. SapConnectionHandler hands a
 * connection XML straight to SAPConnectionHelper.CheckSAPConnection. AutoRunResultSender converts
 * a run result together with the job detail and submission model. It then sends the output to the
 * query log service, to a new solution file, or as an update of the job's data file, choosing
 * first by JobType and then by ProductType.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Talberen.Core.ServerHelper.Interfaces;
using Talberen.Core.ServerInfrastructure.Interfaces;
using Talberen.Core.ServerInfrastructure.Helpers;
using Talberen.Core.ClientUtility;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Talberen.Core.ServerHelper.Enums;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;
using Talberen.Core.FinxServiceProxy.Services;
using Talberen.Core.ServerInfrastructure.Entities;
using Talberen.Core.ServerInfrastructure;

using ProcEnitities = Talberen.Core.ServerInfrastructure.Entities;

namespace Talberen.Core.ServerHelper
{
    /// <summary>
    /// Row shape for the ExchangeData backup table. JobBackupSqlite stamps the row time with
    /// DateTime.UtcNow itself, so UpdatedDateTime set here is not written.
    /// </summary>
    [Serializable()]
    public class JobBackupData
    {
        public virtual Guid Id { set; get; }
        public virtual JobState CurrentState { set; get; }
        public virtual string UpdatedStatus { set; get; }
        public virtual string ErrorCode { set; get; }
        public virtual DateTime UpdatedDateTime { set; get; }
        public virtual string DataFileId { set; get; }
        public virtual byte[] DataSource { set; get; }
        public virtual string ROIData { set; get; }
        public virtual string LicenseStatus { set; get; }
        public virtual string ROILogKey { set; get; }
        public virtual string ErrorMessage { set; get; }
        public virtual string UserId { set; get; }
    }
    /// <summary>
    /// AutoRunJobExecutor compares Type with the name of EnumWorkerRepository.SQLITE, and for that
    /// type treats ConnectionString as a file path that must exist. JobId must parse as a Guid,
    /// because it replaces the request id used as the backup row key.
    /// </summary>
    public class BackUpSoucre
    {
        public virtual string Type { set; get; }
        public virtual string ConnectionString { set; get; }
        public virtual string JobId { set;get; }
    }
    public class JobResult
    {

        public string JobID { get; set; }
        public string WorkerId { get; set; }

        public EnumJobStatus JobStatus { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so RunResult is null only if a caller assigns null.
        /// </summary>
        Dictionary<string, object> runResult = new Dictionary<string, object>();

        public Dictionary<string, object> RunResult { get { return runResult; } set { runResult = value; } }

    }

    /// <summary>
    /// AutoRunJobConversion reads ScriptInfo and DataSources.DataFileId without null checks, so
    /// both must be set before conversion.
    /// </summary>
    public class JobDetail
    {

        public ScriptInfo ScriptInfo { get; set; }
        public DataSourceInfo DataSources { get; set; }
        public string sapConnectionname { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string TenantId { get; set; }
        public string TeamspaceId { get; set; }
        public string JobId { get; set; }
        public string JobType { get; set; }
        public string ExecutionInfoXml { get; set; }
        public string ProductType { get; set; }
        public string DestinationStoreRefID { get; set; }
        public XDocument ServerParams { get; set; }
        /// <summary>
        /// Optional; conversion reads only its "RunTimeScriptName" entry, and only when that entry
        /// is present.
        /// </summary>
        public Dictionary<string, object> RunProperties { get; set; }
        public string SolutionType { get; set; }
    }
    public class ScriptInfo
    {
        public string SolutionId { get; set; }
        public string SolutionLibraryId { get; set; }
    }
    public class DataSourceInfo
    {
        public string DataFileId { get; set; }
        public string DataFileSolutionId { get; set; }
        public string DataFileLibraryId { get; set; }
        public string SoapMessage { get; set; }
    }
}


namespace Talberen.Core.ServerHelper
{
    public class SapConnectionHandler
    {
        public virtual bool TestConnection(string xml)
        {
            return SAPConnectionHelper.CheckSAPConnection(xml);
        }
    }
}

namespace Talberen.Core.ServerHelper.ResultSender
{
    public class AutoRunResultSender : IJobResultPost<ProcEnitities.AutoRunResult>
    {
        /// <summary>
        /// Sends the converted result to one of three destinations. RunLaterSQL jobs go to the
        /// query log service under "Query". Other jobs whose product is "Query", compared
        /// case-insensitively, post a new file to the script's solution. Every other job updates
        /// the existing data file in place. Failures are logged and rethrown, and a failed query
        /// log upload returns false. Success returns true.
        /// </summary>
        public bool PostResult(ProcEnitities.AutoRunResult postResult, SubmissionDataModel submissionDataModel, JobDetail jobDetail, string baseUrl)
        {
            try
            {
                // Conversion runs inside the try, so a conversion failure is logged and rethrown
                // like an upload failure, and no destination is touched.
                var outputFile = IntServerHelper.ResultSender.AutoRunResultConverter.ConvertExecutedResult(jobDetail, postResult, submissionDataModel, baseUrl);

                var s = new FileGetPostService();
                // JobType is tested first, so a RunLaterSQL job whose product is Query still goes
                // to the log service. This comparison is ordinal and case-sensitive, unlike the
                // ProductType test.
                if (jobDetail.JobType.Equals(JobTypeEnum.RunLaterSQL.ToString()))
                {
                    var logSvc = new ROILogsSyncService();
                    // Post is waited on, and its false result on a failed upload is returned
                    // instead of true.
                    if (!logSvc.Post(outputFile, "Query").ConfigureAwait(false).GetAwaiter().GetResult())
                        return false;

                }
                else if (jobDetail.ProductType.Equals("Query", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    // Blocks until the upload ends and discards whatever it yields, so only an
                    // exception keeps the method from returning true.
                    s.Post(outputFile, jobDetail.ScriptInfo.SolutionLibraryId, jobDetail.ScriptInfo.SolutionId, "",false,false).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                else
                {
                    // Overwrites the file named by DataSources, so DataSources must be non-null
                    // for jobs that are neither RunLaterSQL nor Query.
                    s.Update(outputFile, jobDetail.DataSources.DataFileLibraryId, jobDetail.DataSources.DataFileSolutionId, jobDetail.DataSources.DataFileId);
                }
                

            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError("Exception occured while Post Result " + ex.Message);
                throw;
            }
            TalberenLogger.Instance.LogError("Post Result Successfull");
            return true;
        }

    }
}
