/*
 * Input models for creating, updating and test-connecting an SAP server configuration. All of them
 * share the logon and auth settings through SAPLogonAndAuthOptions. Post adds scope fields and
 * trims ConnectionName, and the test model extends Post with SAP and Windows logon credentials.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class SAPLogonAndAuthOptions
    {
        [Required]
        [Range(1, 3)]
        [Display(Name = "LogonType")]
        public EnumLogonType LogonType { get; set; }
        [Required]
        public LogonOptions LogonOptions { get; set; }
        [Range(0, 6)]
        [Display(Name = "AuthType")]
        public EnumSapAuthType AuthType { get; set; }
        public AuthOptions AuthOptions { get; set; }
    }

    public class SAPServerConfigurationPut : SAPLogonAndAuthOptions
    {
        /// <summary>
        /// Put takes ConnectionName as given, with no trimming and no length limit, unlike Post.
        /// </summary>
        [Required]
        public string ConnectionName { get; set; }
        [Required]
        public EnumServerType ServerTypeId { get; set; }
        /// <summary>
        /// SystemId is limited to 3 characters here, against 200 in SAPServerConfigurationGet.
        /// </summary>
        [Required, StringLength(3)]
        public string SystemId { get; set; }
        /// <summary>
        /// Client may hold at most 3 characters, all digits. The pattern alone also matches an
        /// empty string, but Required rejects empty strings by default.
        /// </summary>
        [Required, StringLength(3), RegularExpression("^[0-9]*$", ErrorMessage = "Client must be numeric")]
        public string Client { get; set; }
        [StringLength(500)]
        public string Description { get; set; }
        public bool? SncMode { get; set; }
       
    }
    public class SAPServerConfigurationPost: SAPLogonAndAuthOptions
    {
        [Required]
        public EnumScope ScopeId { get; set; }
        [Required]
        public Guid ScopeRefId { get; set; }
        private string _connectionName;
        [StringLength(150), Required]
        public string ConnectionName { 
            get 
            {
                return _connectionName;
            }
            set
            { 
                // Trims on assignment, so " PRD " is stored as "PRD". A null value cannot be
                // assigned, because Trim is called on it.
                _connectionName = value.Trim(); 
            }
        }
        [Required]
        public EnumServerType ServerTypeId { get; set; }
        [Required, StringLength(3)]
        public string SystemId { get; set; }
        [Required, StringLength(3), RegularExpression("^[0-9]*$", ErrorMessage = "Client must be numeric")]
        public string Client { get; set; }
        [StringLength(500)]
        public string Description { get; set; }
        public bool? SncMode { get; set; }
       
    }
    /// <summary>
    /// Carries every Post field plus the SAP user, password and language and the Windows domain
    /// logon.
    /// </summary>
    public class SAPServerConfigurationTestConnection : SAPServerConfigurationPost
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Language { get; set; }
        public string WinDomain { get; set; }
        public string WinUsername { get; set; }
        public string WinPassword { get; set; }
    }
}
