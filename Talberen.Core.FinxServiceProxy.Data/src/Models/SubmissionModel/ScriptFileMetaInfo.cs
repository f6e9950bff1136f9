/*
 * Metadata for one script file in a submission. It extends BaseItem with version, script type,
 * publishing, posting and auto-run flags, SAP target details and review settings.
 */
using Newtonsoft.Json;
using System;

namespace Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel
{
    /// <summary>
    /// meta info for script file
    /// </summary>
    public class ScriptFileMetaInfo : BaseItem
    {
        public string Version { get; set; }

        public string ScriptType { get; set; }

        public MultipleScriptType MultipleScriptType { get; set; }

        public bool PublishAsWebService { get; set; }

        public bool SystemPost { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore, Json.NET omits this property from the output when it is
        /// null, so unset SAP fields don't appear as null in the JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SAPSystemId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SAPClient { get; set; }

        public bool FileAsAttachment { get; set; }

        public bool Autorun { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public EnuQuerySystemUsageLevel SystemUsageLevel { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SAPConnectionName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DataReviewProcessName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DataReviewProcess { get; set; }

        /// <summary>
        /// ReviewerId is a nullable Guid, so a missing reviewer is left out of the JSON rather than
        /// written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ReviewerId { get; set; }
    }
}
