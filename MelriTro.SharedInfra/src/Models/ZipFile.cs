/*
 * One stored blob record: ids, tenant, status byte, creator and creation time, with the whole
 * content held in memory as ZipBlob.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class ZipFile
    {
        public Guid ZipId { get; set; }
        public Guid RefId2 { get; set; }
        public Guid TenantId { get; set; }
        public byte[] ZipBlob { get; set; }
        public byte Status { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
