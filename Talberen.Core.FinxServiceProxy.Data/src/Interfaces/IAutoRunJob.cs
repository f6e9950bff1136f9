/*
 * Describes a scheduled automatic run. It holds the schedule as a cron string and an execution
 * time, and whether the run is enabled. It names the script and data file by id, store id, version
 * and file name, and the site it belongs to. It also carries the job and run details as XML
 * strings. The interface only declares properties; implementers hold the values.
 */
using System;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface IAutoRunJob
    {
        int AutoRunScheduleId { get; set; }

        string CronString { get; set; }

        bool Enabled { get; set; }

        DateTime ExecutionTime { get; set; }

        string FileServerGuid { get; set; }

        string FileUrl { get; set; }

        IJobType JobType { get; set; }

        string JobXml { get; set; }

        bool OOBWorkflow { get; set; }

        IProductMaster ProductMaster { get; set; }

        bool RowlockForRead { get; set; }

        string RunInfoXml { get; set; }

        string Runner { get; set; }

        Guid SiteIdentifier { get; set; }

        string SiteUrl { get; set; }

        bool Validate { get; set; }

        string ScriptId { get; set; }

        string ScriptStoreId { get; set; }

        string DataSourceFileId { get; set; }

        string dataSourceStorerefid { get; set; }

        string ScriptVersion { get; set; }

        string DataFileName { get; set; }

        string ScriptFileName { get; set; }

        string AssignmentId { get; set; }
    }
}
