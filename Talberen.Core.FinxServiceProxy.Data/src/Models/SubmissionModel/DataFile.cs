/*
 * A data file submission item. Through DataTemplate it carries BaseItem's fields and a version,
 * and it adds the script it goes with, review and posting settings, an SAP target, row counts and
 * auto-run settings.
 */
using System.Collections.Generic;

namespace Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel
{
    public class DataFile : DataTemplate
    {
        public string DataReviewProcess { get; set; }

        public string PropertyPromotionValues { get; set; }

        public string ScriptName { get; set; }

        public string ScriptVersion { get; set; }

        public string ScriptStoreId { get; set; }

        public string ReviewerId { get; set; }

        public bool SystemPost { get; set; }

        public string SAPSystemId { get; set; }

        public string SAPClient { get; set; }

        public bool Autorun { get; set; }

        public string SAPConnectionName { get; set; }

        /// <summary>
        /// TotalRows and ErrorRows are plain counts; nothing here keeps ErrorRows at or below
        /// TotalRows.
        /// </summary>
        public int TotalRows { get; set; }

        public int ErrorRows { get; set; }

        public string DataPostStatus { get; set; }

        public string AutoRunTime { get; set; }

        public bool AutoRunAfterReview { get; set; }
        public string FileInfo { get; set; }

        /// <summary>
        /// May be null when no extra name and value pairs are set.
        /// </summary>
        public Dictionary<string, string> ExtendedProperties { get; set; }

        public string ROI { get; set; }
    }
}
