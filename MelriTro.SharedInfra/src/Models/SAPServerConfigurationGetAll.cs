/*
 * List item for SAP server configurations. Logon and auth options arrive as JSON strings and are
 * parsed into objects each time they are read. TenantId and ConnectionName both carry Key
 * attributes, so together they identify a row.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class SAPServerConfigurationGetAll 
    {
        [Key]
        public Guid TenantId { get; set; }
        /// <summary>
        /// ScopeRefName is an int here, while the other configuration models hold it as a string.
        /// </summary>
        public int ScopeRefName { get; set; }
        public EnumScope ScopeId { get; set; }
        public Guid ScopeRefId { get; set; }
        [Key]
        public string ConnectionName { get; set; }
        public int ServerTypeId { get; set; }
        public string SystemId { get; set; }
        public string Client { get; set; }
        [StringLength(500)]
        public string Description { get; set; }
        public bool? SncMode { get; set; }
        public EnumLogonType LogonType { get; set; }
        public LogonOptions LogonOptions
        {
            get
            {
                // Returns null when LogonOptionsStr is null, and otherwise a newly deserialized
                // object. The setter ignores its value, so LogonOptionsStr is the only source.
                return LogonOptionsStr == null ? null : JsonConvert.DeserializeObject<LogonOptions>(LogonOptionsStr);
            }
            set
            {
            }
        }
        [JsonIgnore]
        public string LogonOptionsStr { get; set; }
        [Range(0, 6)]
        [Display(Name = "AuthType")]
        public EnumSapAuthType AuthType { get; set; }
        public AuthOptions AuthOptions
        {
            get
            {
                // Follows the same pattern: AuthOptionsStr is the only source, and any value
                // assigned to AuthOptions is discarded.
                return AuthOptionsStr == null ? null : JsonConvert.DeserializeObject<AuthOptions>(AuthOptionsStr);
            }
            set
            {
            }
        }
        public Guid CreatedBy { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime CreatedDate { get; set;}
        public DateTime ModifiedDate { get; set; }
        /// <summary>
        /// Kept out of serialized output, so only the parsed AuthOptions is exposed.
        /// </summary>
        [JsonIgnore]
        public string AuthOptionsStr { get; set; }
    }
}
