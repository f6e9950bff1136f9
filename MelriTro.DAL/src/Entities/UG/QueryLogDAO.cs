/*
 * Entity Framework entity for one query run log row in the QueryRoi table, also shaped for XML
 * serialization. The run time is held as a DateTimeOffset for the database, while a NotMapped
 * string property carries it in XML under the DateTimeOfRun element name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace MelriTro.DAL.Entities.UG
{
    [Table("QueryRoi")]
    public class QueryLogDAO
    {
        [Key]
        public Guid Id { get; set; }
        public Guid LogId { get; set; }
        public string QueryFileName { get; set; }
        public string UserName { get; set; }
        public string SAPSystem { get; set; }
        public long NumberOfRecords { get; set; }
        public string TimeToExecute { get; set; }
        public string TablesUsed { get; set; }
        public string OutputFields { get; set; }
        public string SelectionFields { get; set; }
        public string ResultFileName { get; set; }
        public string ReasonForRun { get; set; }
        public string Client { get; set; }

        /// <summary>
        /// The getter writes seven fractional-second digits and the offset as +hh:mm (zzz). The
        /// setter uses DateTimeOffset.Parse, so null throws ArgumentNullException and unparsable
        /// text throws FormatException.
        /// </summary>
        [XmlElement("DateTimeOfRun")]
        [NotMapped]
        public string DateTimeOfRunString
        {
            get { return DateTimeOfRun.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"); }
            set { DateTimeOfRun = DateTimeOffset.Parse(value); }
        }

        [XmlIgnore]
        public DateTimeOffset DateTimeOfRun { get; set; }
        public long QueryUnattendedLogId { get; set; }
        public string ConnectUserName { get; set; }
        public Guid CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string CRMCustomerId { get; set; }
        public string Product { get; set; }
        public string ClientProduct { get; set; }
        public string ProductVersion { get; set; }
        public string License { get; set; }
        public string CRMLicenseId { get; set; }
        public string Source { get; set; }
        public Guid ReferenceId { get; set; }
        public bool IsLogSync { get; set; }

        /// <summary>
        /// Filled by the database on insert; EF reads the value back after SaveChanges, so callers
        /// do not set it.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long QueryLogId { get; set; }
    }
}
