/*
 * Maps a saved workflow draft in WF_Drafts, with the data item and process definition it belongs
 * to, its tenant and teamspace, and who created it and when.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities.WF
{
    [Table("WF_Drafts")]
    public class Draft
    {
        /// <summary>
        /// The application assigns Id.
        /// </summary>
        [Key]
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }
        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
        public Guid DataItemId { get; set; }
        public Guid ProcDefId { get; set; }
        public string ProcDefName { get; set; }
        public DateTime CreationDate { get; set; }
        public Guid CreatedBy { get; set; }
    }
}
