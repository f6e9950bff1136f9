/*
 * Entity Framework entity for one job record; the class name differs from its table, so raw SQL
 * and queries against the database must use the IS_AutoRunDetail table name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities.IS
{
    [Table("IS_AutoRunDetail")]
    public class IS_JobDetail
    {
        [Key]
        public Guid Id { get; set; }
        public Guid TenantID { get; set; }
        public Guid UserID { get; set; }
        public Guid TeamspaceID { get; set; }
        public string ProductType { get; set; }
        public byte CurrentState { get; set; }
        public string SapConnectionName { get; set; }
        public string ErrorMessage { get; set; }
        public Guid ScriptId { get; set; }
        public Guid ScriptStorerefId { get; set; }
        public Guid DataFileId { get; set; }
        public Guid DataFileStorerefId { get; set; }
        public string DataFileSoapMsg { get; set; }
        public string UserName { get; set; }
        public Guid WorkerId { get; set; }
        /// <summary>
        /// Stored as a byte rather than a bool, so callers compare numeric values instead of true
        /// or false.
        /// </summary>
        public Byte IsAborted { get; set; }
        public string Note { get; set; }
        public int SubStatus{ get; set; }
    }

}
