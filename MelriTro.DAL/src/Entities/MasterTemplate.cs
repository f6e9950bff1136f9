/*
 * EF mapping of the MasterMailTemplateConfiguration table, keyed by TemplateId. Each row holds a
 * name, code name, subject, description and Value text, with no length limit on Value, for one
 * LanguageId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities
{
    [Table("MasterMailTemplateConfiguration")]
    public class MasterTemplate
    {
        [Key]
        public Guid TemplateId { get; set; }

        [StringLength(256)]
        public string Name { get; set; }

        [StringLength(100)]
        public string CodeName { get; set; }

        public string Value { get; set; }

        public long LanguageId { get; set; }

        public byte? State { get; set; }

        [StringLength(500)]
        public string Subject { get; set; }

        [StringLength(1000)]
        public string Description { get; set; }

    }
}
