/*
 * Shapes for usage logs of script runs. ROILogCommon holds the fields shared by every run: license
 * and URLs, script and data file, ERP connection, success and error counts and run timing.
 * TransactionROILogs adds recording and time-saving figures, and QueryROILogs adds the tables and
 * fields a query used.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models.UG
{
    public class ROILogCommon
    {
        public Guid LogId { get; set; }
        public string LicenseUser { get; set; }
        public string ConnectURL { get; set; }
        public string CentralURL { get; set; }
        public string ScriptType { get; set; }
        /// <summary>
        /// Success and error counts are plain ints, so nothing here stops a negative value.
        /// </summary>
        public int TotalProcessedSuccess { get; set; }
        public int ErroredRuns { get; set; }
        public string RunFailReason { get; set; }
        public string ScriptName { get; set; }
        public DateTime TimeToExecute { get; set; }
        public string ErpUserName { get; set; }
        public string ErpServer { get; set; }
        public string ErpClient { get; set; }
        public DateTime DateTimeofRun { get; set; }
        public string ReasonforRun { get; set; }
        public string DataFileType { get; set; }
        public string ScriptTitle { get; set; }

        public string DataFile { get; set; }
        public string RunType { get; set; }

        public string Credentials { get; set; }

        public string CRMLicenseId { get; set; }
        public string ProductVersion { get; set; }
        public string ClientProduct { get; set; }
        public string License { get; set; }
    }

    public class TransactionROILogs : ROILogCommon
    {

        /// <summary>
        /// Apart from AverageRecordingTime, the time figures in this class are strings, so any
        /// arithmetic on them needs parsing first.
        /// </summary>
        public string RecordingMode { get; set; }
        public string Tcode { get; set; }
        public DateTime AverageRecordingTime { get; set; }
        public string TotalManualTime { get; set; }
        public string TotalTalberenTime { get; set; }
        public string TimeSavedPerRecord { get; set; }
        public string TotalTimeSaved { get; set; }
        public string RunnerTime { get; set; }

    }

    public class QueryROILogs : ROILogCommon
    {
        /// <summary>
        /// Tables and fields are single strings rather than lists, so several names have to share
        /// one value.
        /// </summary>
        public string TablesUsed { get; set; }
        public string OutputFields { get; set; }
        public string SelectedFields { get; set; }
    }
}
