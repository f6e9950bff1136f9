/*
 * Maps a named type to its required XML validation schema and an optional XSLT, both stored in xml
 * columns. With no [Key] given, EF picks Id as the key by naming convention.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL
{
    [Table("WFTypeLookup")]
    public class WFTypeLookup
    {
        #region Public Properties
        public Guid Id { get; set; }

        [Required]
        [StringLength(50)]
        public string Name { get; set; }

        [Column(TypeName = "xml")]
        [Required]
        public string ValidateSchema { get; set; }

        [Column(TypeName = "xml")]
        public string Xslt { get; set; }

        #endregion
    }
}
