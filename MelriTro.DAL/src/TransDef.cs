/*
 * Entity for a transition in WF_TransDef, tied to a ProcDef through ProcDefID and WfProcDef.
 * FromTag and ToTag are plain ints with no navigation, so any link to activities is by value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL
{
    [Table("WF_TransDef")]
    public class TransDef
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid ID { get; set; }

        public Guid ProcDefID { get; set; }

        [StringLength(100)]
        public string Name { get; set; }

        public int FromTag { get; set; }

        public int ToTag { get; set; }

        public string Condition { get; set; }

        public virtual ProcDef WfProcDef { get; set; }
    }
}
