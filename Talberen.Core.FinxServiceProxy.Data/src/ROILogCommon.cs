/*
 * Plain data classes for ROI log entries. ROILogCommon holds the fields shared by every run
 * record, and TransactionROILogs and QueryROILogs extend it with fields for the two run kinds. The
 * classes hold no logic: every member is an auto-property with a public getter and setter. A new
 * instance therefore carries C# defaults (null strings, zero counts, DateTime.MinValue) until each
 * field is filled. The System.Xml.Serialization import supplies the one attribute that shapes the
 * XML form of the run date.
 */
using System;
using System.Xml.Serialization;

namespace Talberen.Core.FinxServiceProxy.Data
{
    /// <summary>
    /// Used to store ROI Log information
    /// </summary>
    public class ROILogCommon
    {
        public Guid LogId { get; set; }

        /// <since>18.5</since>
        public string LicenseUser { get; set; }

        public string ConnectURL { get; set; }

        public string CentralURL { get; set; }

        public string ScriptType { get; set; }

        /// <summary>
        /// The success count and the errored-run count are independent integers that start at zero,
        /// and nothing here keeps them consistent with each other.
        /// </summary>
        public int TotalProcessedSuccess { get; set; }

        public int ErroredRuns { get; set; }

        public string RunFailReason { get; set; }

        public string ScriptName { get; set; }

        /// <since>18.0</since>
        public DateTime TimeToExecute { get; set; }

        /// <since>19.0</since>
        public string ErpUserName { get; set; }

        /// <since>19.0</since>
        public string ErpServer { get; set; }

        /// <since>19.0</since>
        public string ErpClient { get; set; }

        /// <summary>
        /// With XmlSerializer this value is written as an xs:date, so only the date part survives;
        /// a time of day set here is dropped in the XML and reads back as midnight.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime DateTimeofRun { get; set; }

        /// <since>19.0</since>
        public string ReasonforRun { get; set; }

        /// <since>18.0</since>
        public string DataFileType { get; set; }

        /// <since>18.0</since>
        public string ScriptTitle { get; set; }

        public string DataFile { get; set; }

        public string RunType { get; set; }

        public string Credentials { get; set; }

        public string CRMLicenseId { get; set; }

        public string ProductVersion { get; set; }

        public string ClientProduct { get; set; }

        public string License { get; set; }
    }

    /// <summary>
    /// Represents Transaction ROI Information
    /// </summary>
    public class TransactionROILogs : ROILogCommon
    {
        public string RecordingMode { get; set; }

        public string Tcode { get; set; }

        /// <summary>
        /// These durations are kept as strings, so no format check or arithmetic happens here;
        /// TotalTimeSaved is not derived from the other time fields.
        /// </summary>
        public string TotalManualTime { get; set; }

        public string TotalTalberenTime { get; set; }

        public string TimeSavedPerRecord { get; set; }

        public string TotalTimeSaved { get; set; }

        /// <since>18.0</since>
        public string RunnerTime { get; set; }
    }

    /// <summary>
    /// Represents Query ROI Information
    /// </summary>
    public class QueryROILogs : ROILogCommon
    {
        public string TablesUsed { get; set; }

        public string OutputFields { get; set; }

        public string SelectedFields { get; set; }
    }
}
