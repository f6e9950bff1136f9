/*
 * Stores a named connection to an outside web service, with its URL, credentials, scope and audit
 * fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class ExternalWebServiceModel
    {
        /// <summary>
        /// The connection name is the key and must be non-blank, so each connection is identified
        /// by text rather than a Guid.
        /// </summary>
        [Key]
        [Required]
        public string ConnectionName { get; set; }
        [Required]
        public string URL { get; set; }
        public string APIKey { get; set; }
        public string SecretCode { get; set; }
        public Guid TenantId { get; set; }
        public Guid ScopeRefId { get; set; }
        public int ScopeId { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public byte[] RowVersion { get; set; }
    }
}
