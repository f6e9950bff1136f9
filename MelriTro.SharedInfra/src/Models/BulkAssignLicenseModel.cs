using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// Class defined to hold the user and license details.
    /// </summary>  
    public class BulkAssignLicenseModel
    {
        /// <summary>
        /// Required only rejects a null array; an empty array still passes validation, so callers
        /// must handle assigning to no users.
        /// </summary>
        [Required]
        public Guid[] UserId { get; set; }
        /// <summary>
        /// Required has no effect on a non-nullable Guid, so Guid.Empty passes validation when the
        /// field is omitted.
        /// </summary>
        [Required]
        public Guid LicenseTypeId { get; set; }
        [Required]
        public Guid ProductId { get; set; }
    }
}
