/*
 * Maps a library row in the FrLibrary table, keyed by id plus TeamspaceId, with its name, type,
 * workflow settings, audit users and a RowVersion concurrency token.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities
{
    [Table("FrLibrary")]
    public class FrLibrary
    {
        /// <summary>
        /// The application supplies both key parts. Column orders 0 and 2 only fix their sequence
        /// in the composite key, so the gap has no effect.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        public Guid id { get; set; }


        [Key]
        [Column(Order = 2)]
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        public Guid TeamspaceId { get; set; }


        [Required]
        public Guid TenantId { get; set; }


        /// <summary>
        /// Name is required and capped at 256 characters, while Description allows 2000.
        /// </summary>
        [Required]
        [StringLength(256)]
        public string Name { get; set; }


        [StringLength(2000)]
        public string Description { get; set; }

        /// <summary>
        /// Type, State and WorkflowType are nullable bytes, so an unset value is stored as null.
        /// </summary>
        public Byte? Type { get; set; }

        public Byte? State { get; set; }

        public bool? Versioning { get; set; }

        public Byte? WorkflowType { get; set; }


        [StringLength(256)]
        public string WorkflowName { get; set; }

        public Guid? CreatedBy { get; set; }


        public DateTime? CreatedDate { get; set; }

        public Guid? ModifiedBy { get; set; }


        public DateTime? ModifiedDate { get; set; }

        public virtual User ModifiedByUser { get; set; }

        public virtual User CreatedByUser { get; set; }

        public string PropPromotionMetadata { get; set; }

        [Timestamp]
        public byte[] RowVersion { get; set; }

        public Guid SSID { get; set; }
        public Guid ChildSSID { get; set; }
    }
}
