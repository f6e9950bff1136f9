/*
 * Maps one row of the AppTemplate table through Entity Framework data annotations. [Table] names
 * the table, [Key] makes TemplateId the primary key, and StringLength caps the text columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities
{
    /// <summary>
    /// E-mail template of a teamspace, per language (Finx.AppTemplate table).
    /// </summary>
    [Table("AppTemplate")]
    public class AppTemplate
    {
        [Key]
        public Guid TemplateId { get; set; }

        [StringLength(256)]
        public string Name { get; set; }

        [StringLength(100)]
        public string CodeName { get; set; }

        /// <summary>
        /// Value has no StringLength, so unlike Name, CodeName, Subject and Description its length
        /// is not capped by annotation.
        /// </summary>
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
}
