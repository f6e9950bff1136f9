/*
 * Describes one field in a script's reference schema: name, type, optional length and nullability,
 * mapping, formula, display flags and audit data, with a navigation to an FR_FileInfo_ScriptFiles
 * row.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.DAL.Entities
{
    public class FR_FileInfo_ReferenceSchemaInfo
    {
        public Guid Id { get; set; }
        public Guid ScriptId { get; set; }
        /// <summary>
        /// Only FieldName (100 characters) and FieldType (50 characters) are required; the
        /// description and formula allow up to 500.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string FieldName { get; set; }
        [StringLength(500)]
        public string FieldDescription { get; set; }
        [Required]
        [StringLength(50)]
        public string FieldType { get; set; }
        [StringLength(50)]
        public string MappedTo { get; set; }
        public int? FieldLength { get; set; }
        public bool? AllowNulls { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public short? Version { get; set; }
        [StringLength(500)]
        public string FieldFormula { get; set; }
        public bool? CalculatedColumn { get; set; }
        /// <summary>
        /// Both flags are non-nullable bools, so they default to false when not set.
        /// </summary>
        public bool IsVisible { get; set; }
        public bool IsReadOnly { get; set; }

        public virtual FR_FileInfo_ScriptFiles FR_FileInfo_ScriptFiles { get; set; }
    }
}
