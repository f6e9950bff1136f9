/*
 * Holds one reference data record for a script as a raw string, with optional version and audit
 * fields, a store id and an IsLatest flag.
 */
using System;

namespace MelriTro.DAL.Entities
{
    public class FR_FileInfo_ReferenceData
    {
        public Guid Id { get; set; }
        public Guid ScriptId { get; set; }
        public Guid? Note { get; set; }
        public string Data { get; set; }
        public short? Version { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public Guid StoreId { get; set; }
        public bool IsLatest { get; set; }
    }
}
