/*
 * Holds a task's settings as plain get/set properties over private fields, with no logic between
 * them. Every string field except scheduledDate starts as an empty string and every boolean starts
 * false. A fresh instance serialized to JSON therefore writes "" and false for those members
 * rather than null. The Newtonsoft import serves only the attribute on ScheduledDate.
 */
using Newtonsoft.Json;

namespace Talberen.Core.FinxServiceProxy.Data
{
    /// <summary>
    /// Task related Details
    /// </summary>
    public class TaskData
    {
        /// <summary>
        /// Each field is read and written only through its matching property below. No setter
        /// validates or normalizes its value, so assigning null replaces an empty-string default
        /// and is then serialized as null.
        /// </summary>
        private bool _systemPost;
        private string _reviewer = string.Empty;
        private string _sAPSystemIDs = string.Empty;
        private string sapclient = string.Empty;
        private bool fileasAttachment;
        private string dataReviewProcess = string.Empty;
        private bool autorun;
        private string dataReviewProcessid = string.Empty;
        /// <summary>
        /// Left without an initializer, so it starts null; together with the attribute on
        /// ScheduledDate, Newtonsoft serialization leaves this member out of the JSON until a value
        /// is set, unlike the other strings, which are written as "".
        /// </summary>
        private string scheduledDate;

        /// <summary>
        /// Gets is reviwer
        /// </summary>
        public string Reviewer
        {
            get
            {
                return _reviewer;
            }

            set
            {
                _reviewer = value;
            }
        }

        /// <summary>
        /// Gets whether script is posted or not
        /// </summary>
        public bool SystemPost
        {
            get
            {
                return _systemPost;
            }

            set
            {
                _systemPost = value;
            }
        }

        /// <summary>
        /// Gets system ID
        /// </summary>
        public string SAPSystemID
        {
            get
            {
                return _sAPSystemIDs;
            }

            set
            {
                _sAPSystemIDs = value;
            }
        }

        /// <summary>
        /// Gets SAP ID
        /// </summary>
        public string SAPClient
        {
            get
            {
                return sapclient;
            }

            set
            {
                sapclient = value;
            }
        }

        /// <summary>
        /// Gets FileAsAttachment
        /// </summary>
        public bool FileAsAttachment
        {
            get
            {
                return fileasAttachment;
            }

            set
            {
                fileasAttachment = value;
            }
        }

        /// <summary>
        /// Gets DataReviewProcess
        /// </summary>
        public string DataReviewProcess
        {
            get
            {
                return dataReviewProcess;
            }

            set
            {
                dataReviewProcess = value;
            }
        }

        /// <summary>
        /// Gets whether document is a autorun document or not
        /// </summary>
        public bool Autorun
        {
            get
            {
                return autorun;
            }

            set
            {
                autorun = value;
            }
        }

        /// <summary>
        /// Gets PromotionProcessId
        /// </summary>
        public string DataReviewProcessId
        {
            get
            {
                return dataReviewProcessid;
            }

            set
            {
                dataReviewProcessid = value;
            }
        }

        /// <summary>
        /// Gets Schedule date
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ScheduledDate
        {
            get
            {
                return scheduledDate;
            }

            set
            {
                // Assigning null again removes ScheduledDate from serialized output.
                scheduledDate = value;
            }
        }
    }
}
