/*
 * Entity for a performer bound to a workflow process in WF_Performer, storing name, email, user
 * key and lookup key, with each string capped at 128 characters. WFProcess is a virtual navigation
 * to a WF_Process, whose constructor starts its WFPerformer set empty.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace MelriTro.DAL
{
    [Table("WF_Performer")]
    public class WF_Performer
    {
        /// <summary>
        /// Not database-generated, so each new performer needs its ID set before saving.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid ID { get; set; }

        public Guid ProcId { get; set; }

        public Guid OriginalProcId { get; set; }

        [StringLength(128)]
        public string Name { get; set; }

        [StringLength(128)]
        public string Email { get; set; }

        public Guid UserId { get; set; }

        [StringLength(128)]
        public string FullName { get; set; }

        [StringLength(128)]
        public string PerformerDefName { get; set; }

        [StringLength(128)]
        public string LookupKey { get; set; }

        public virtual WF_Process WFProcess { get; set; }
    }
}
