using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    /// <summary>
    /// Payload for writing a data file's properties and, optionally, its content.
    /// </summary>
    public class DataFileDetailsPut
    {
        /// <summary>
        /// Dictionary of properties
        /// </summary>
        public Dictionary<string, object> Properties { get; set; }

        /// <summary>
        /// File as base64 string
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FileContents { get; set; }
    }
}
