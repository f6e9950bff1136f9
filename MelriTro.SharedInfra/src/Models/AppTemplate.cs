/*
 * Carries text templates in three shapes. GetAppTemplate is the full stored record with tenant,
 * teamspace and audit fields, while UpdateAppTemplate and AddAppTemplate are the smaller inputs
 * for changing or creating a template. The DataAnnotations attributes set the validation limits,
 * and both inputs hold Subject to the same 500-character bound as the stored record.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
 {
    public class GetAppTemplate
    {
        /// <summary>
        /// [Key] marks TemplateId as the record's identity for any mapping that reads
        /// DataAnnotations.
        /// </summary>
        [Key]
        public Guid TemplateId { get; set; }

        [StringLength(256)]
        public string Name { get; set; }

        [StringLength(100)]
        public string CodeName { get; set; }

        public string Value { get; set; }

        public short LanguageId { get; set; }

        public short State { get; set; }

        [StringLength(500)]
        public string Subject { get; set; }

        [StringLength(1000)]
        public string Description { get; set; }

        public Guid TenantId { get; set; }

        public Guid TeamspaceId { get; set; }

        public bool IsSystemCreatedTemplate { get; set; }

        public Guid CreatedBy { get; set; }

        public Guid ModifiedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime ModifiedDate { get; set; }
    }

    public class UpdateAppTemplate
    {
        /// <summary>
        /// [Required] rejects null, empty and whitespace-only text, so an update has to send a
        /// template body.
        /// </summary>
        [Required]
        public string Value { get; set; }

        [Required]
        [StringLength(500)]
        public string Subject { get; set; }

        public string Description { get; set; }
    }

    public class AddAppTemplate
    {
        [Required]
        [StringLength(256)]
        public string Name { get; set; }

        [Required]
        public string Value { get; set; }

        /// <summary>
        /// Not required and non-nullable, so an omitted LanguageId arrives as 0.
        /// </summary>
        public short LanguageId { get; set; }

        [Required]
        [StringLength(500)]
        public string Subject { get; set; }

        [StringLength(1000)]
        public string Description { get; set; }
    }
}
