/*
 * SAP server connection models. LogonOptions holds the host, group, port and router fields.
 * SAPServerConfigurationGet is the validated, typed form, with nested logon and auth option
 * objects. SAPServerConfigurationModel is a flat form where LogonOptions and AuthOptions are
 * strings and the scope and server type are ints.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class LogonOptions
    {
        [StringLength(200)]
        public string ApplicationServerHost { get; set; }
        /// <summary>
        /// InstanceNo has no length limit, unlike the other logon fields, which are capped at 200
        /// characters.
        /// </summary>
        public string InstanceNo { get; set; }
        [StringLength(200)]
        public string LogonGroup { get; set; }
        [StringLength(200)]
        public string MessageServerHost { get; set; }
        [StringLength(200)]
        public string MessageServerPort { get; set; }
        [StringLength(200)]
        public string RouterString { get; set; }
    }

    public class SAPServerConfigurationGet
    {
        /// <summary>
        /// Backing field that always holds the trimmed connection name.
        /// </summary>
        private string _connectionName;
        public string ScopeRefName { get; set; }
        [Required]
        public EnumScope ScopeId { get; set; }
        [Required]
        public Guid ScopeRefId { get; set; }
        [StringLength(150), Required]
        public string ConnectionName
        {
            get
            {
                return _connectionName;
            }
            set
            {
                // Trims on assignment, so "  DEV " is stored as "DEV". The assigned value must not
                // be null, because Trim is called on it.
                _connectionName = value.Trim();
            }
        }
        [Required]
        public EnumServerType ServerTypeId { get; set; }
        [Required, StringLength(200)]
        public string SystemId { get; set; }
        [Required, StringLength(50)]
        public string Client { get; set; }
        [StringLength(500)]
        public string Description { get; set; }
        public bool? SncMode { get; set; }
        /// <summary>
        /// Range limits LogonType to underlying values 1 or 2, whereas SAPLogonAndAuthOptions
        /// allows 1 to 3.
        /// </summary>
        [Required]
        [Range(1, 2)]
        [Display(Name = "LogonType")]
        public EnumLogonType LogonType { get; set; }
        [Required]
        public LogonOptions LogonOptions { get; set; }
        /// <summary>
        /// AuthType must have an underlying value from 0 to 6.
        /// </summary>
        [Range(0, 6)]
        [Display(Name = "AuthType")]
        public EnumSapAuthType AuthType { get; set; }
        public AuthOptions AuthOptions { get; set; }
        public Guid TenantId { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    public class SAPServerConfigurationModel
    {
        public string ConnectionName { get; set; }
        public Guid TenantId { get; set; }
        public int ScopeId { get; set; }
        public Guid ScopeRefId { get; set; }
        public int ServerTypeId { get; set; }
        public string SystemId { get; set; }
        /// <summary>
        /// SystemNumber appears only in this flat form and has no counterpart in
        /// SAPServerConfigurationGet.
        /// </summary>
        public string SystemNumber { get; set; }
        public string ScopeRefName { get; set; }
        public string Client { get; set; }
        public string Description { get; set; }
        public bool? SncMode { get; set; }
        public string RouterString { get; set; }
        public EnumLogonType LogonType { get; set; }
        public string LogonOptions { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public EnumSapAuthType AuthType { get; set; }
        public string AuthOptions { get; set; }

        /// <summary>
        /// Declared virtual so a derived type can override the creator's and modifier's display
        /// names.
        /// </summary>
        public virtual string CreatedByUser { get; set; }
        public virtual string ModifiedByUser { get; set; }
    }
}
