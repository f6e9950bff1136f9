/*
 * Entity Framework entity for one transaction run log row in TransactionRoi, also shaped for XML
 * serialization. Activity and upload times are DateTimeOffset columns for the database. Each is
 * mirrored by a NotMapped string property that XML writes under the element name without the
 * String suffix. Timing fields such as RunTime, ManualUploadTime and TimeSaved are plain strings,
 * and nothing here parses them.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace MelriTro.DAL.Entities.UG
{
    [Table("TransactionRoi")]
    public class TransactionLogDAO
    {
        [Key]
        public Guid Id { get; set; }
        public Guid LogId { get; set; }

        /// <summary>
        /// Uses the same round-trip format as the upload time, with seven fractional-second digits
        /// and a +hh:mm offset. Setting null or unparsable text throws from DateTimeOffset.Parse.
        /// </summary>
        [XmlElement("ActivityDateTime")]
        [NotMapped]
        public string ActivityDateTimeString
        {
            get { return ActivityDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"); }
            set { ActivityDateTime = DateTimeOffset.Parse(value); }
        }

        [XmlIgnore]
        public DateTimeOffset ActivityDateTime { get; set; }

        [XmlElement("UploadTime")]
        [NotMapped]
        public string UploadTimeString
        {
            get { return UploadTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"); }
            set { UploadTime = DateTimeOffset.Parse(value); }
        }

        [XmlIgnore]
        public DateTimeOffset UploadTime { get; set; }

        /// <summary>
        /// A database identity assigned on insert and read back by EF after SaveChanges, separate
        /// from the Guid key Id.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long TransactionLogId { get; set; }
        public long RecordsUploaded { get; set; }
        public long RunErrors { get; set; }
        public Guid CustomerId { get; set; }
        public string TxrTitle { get; set; }
        public string DataFile { get; set; }
        public string SAPSystem { get; set; }
        public string SAPUser { get; set; }
        public string SAPClient { get; set; }
        public string ReasonForRun { get; set; }
        public string Product { get; set; }
        public string RunTime { get; set; }
        public string ConnectUserName { get; set; }
        public string CustomerName { get; set; }
        public string CRMCustomerId { get; set; }
        public string ManualUploadTime { get; set; }
        public string ShuttleUploadTime { get; set; }
        public string TimeSaved { get; set; }
        public string TotalTimeSaved { get; set; }
        public string RecordingMode { get; set; }
        public string SAPTCode { get; set; }
        public string Source { get; set; }
        public string ClientProduct { get; set; }
        public string ProductVersion { get; set; }
        public string License { get; set; }
        public string CRMLicenseId { get; set; }
        public Guid ReferenceId { get; set; }
        public bool IsLogSync { get; set; }
        public string RunfailReason { get; set; }
    }
}
