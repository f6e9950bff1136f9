using Newtonsoft.Json;

namespace Talberen.Core.FinxServiceProxy.Data
{
    /// <summary>
    /// Every property is left out of the serialized JSON while it is null, so a partly filled blob
    /// sends only the fields that were set.
    /// </summary>
    public class ScriptFileBlob
    {
        /// <summary>
        /// DocumentUploadLib Unique Id
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        /// <summary>
        /// Binded Binary File Contents
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FileContent { get; set; }

        /// <summary>
        /// File Name
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        /// <summary>
        /// Input File Id of InputFileLib
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string InputFileID { get; set; }
    }
}
