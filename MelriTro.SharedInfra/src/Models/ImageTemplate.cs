/*
 * Carries a stored image as raw bytes keyed by ImageID, along with the smaller update input that
 * replaces those bytes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class ImageTemplate
    {
        [Key]
        public Guid ImageID { get; set; }

        public byte[] ImageValue { get; set; }

        public Guid? UserId { get; set; }

        public Guid? TenantId { get; set; }

        public int? StoreType { get; set; }
    }

    public class UpdateImageTemplate
    {
        /// <summary>
        /// Null fails validation, but an empty array passes.
        /// </summary>
        [Required]
        public byte[] ImageValue { get; set; }

        public int? StoreType { get; set; }
    }
}
