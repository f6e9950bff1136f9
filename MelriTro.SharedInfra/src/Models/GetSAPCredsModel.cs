/*
 * Read model for a stored SAP credential entry. The connection detail is kept as a JSON string,
 * and ConnectionDetail parses that string each time it is read.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// SapCredsGet class for holding additional fields for Put call on sap_creds table
    /// </summary>

    public class SapCredsGet
    {
        public Guid? CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int ServerTypeId { get; set; }

        [StringLength(150)]
        public string ConnectionName { get; set; }
        /// <summary>
        /// CredsType, not UserCredsId, carries the Key attribute.
        /// </summary>
        [Key]
        public SapCredsType CredsType { get; set; }
        [Required]
        public string UserCredsId { get; set; }

       public int? AuthType { get; set; }

       public string AuthOptions { get; set; }
        [Required]
        public ConnectionDetail ConnectionDetail
        {
            // Returns null when ConnectionDetailStr is null; otherwise it deserializes the string
            // afresh, so each read returns a new object.
            get
            {
                return ConnectionDetailStr == null ? null : JsonConvert.DeserializeObject<ConnectionDetail>(ConnectionDetailStr);
            }
            // The assigned value is discarded, so to change the detail, set ConnectionDetailStr.
            set
            {
            }
        }  
        /// <summary>
        /// Kept out of JSON output, so clients see only the parsed ConnectionDetail.
        /// </summary>
        [JsonIgnore]
        public string ConnectionDetailStr { get; set; }

    }
    /// <summary>
    /// A narrow projection holding only the connection name and its auth settings.
    /// </summary>
    public class SAPProjection
    {
        public string ConnectionName { get; set; }
        public int? AuthType { get; set; }
        public string AuthOptions { get; set; }
    }
}
