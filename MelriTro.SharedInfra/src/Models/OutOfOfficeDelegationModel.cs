/*
 * Write model of one out-of-office delegation. Tenant, teamspace, the from and to users and the
 * date range are required, and audit fields sit beside them.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class OutOfOfficeDelegationModel
    {
        [Required]
        public Guid TenantId { get; set; }
        [Required]
        public Guid TeamspaceId { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public Guid? ModifiedBy { get; set; }
        public long Ordinal { get; set; }
        [Required]
        public Guid FromUserId { get; set; }
        [Required]
        public DateTime StartDate { get; set; }
        [Required]
        public DateTime EndDate { get; set; }
        [Required]
        public Guid ToUserId { get; set; }
        /// <summary>
        /// Status and Type are raw 16-bit codes here, while the OData model uses enum types; Status
        /// is 0 when unset.
        /// </summary>
        public Int16 Status { get; set; }
        [Required]
        public Int16 Type { get; set; }
        /// <summary>
        /// At most 50 characters; null passes.
        /// </summary>
        [StringLength(50)]
        public string Value { get; set; }
    }
}
