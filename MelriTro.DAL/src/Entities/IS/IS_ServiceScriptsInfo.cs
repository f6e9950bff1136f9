/*
 * Entity Framework entity holding a service's script properties text and script binary, keyed by
 * ServiceId, so there is at most one script row per service id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities.IS
{
    [Table("IS_ServiceScriptsInfo")]
    public class IS_ServiceScriptsInfo
    {
        [Key]
       public Guid ServiceId { get; set; }
        public string ScriptProps { get; set; }
        public byte[] ScriptBlob { get; set; }
        public Guid CreatedBy { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }

        public virtual IS_ServiceData ServiceData { get; set; }
    }
}
