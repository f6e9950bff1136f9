/*
 * Stores a zip archive as bytes under a ZipId key, together with the tenant, the creator, the
 * creation time and a status byte.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities
{
    public class FR_ZipFiles
    {
        [Key]
        public Guid ZipId { get; set; }               
        public Guid RefId2 { get; set; }
        public Guid TenantId { get; set; }
        public byte[] ZipBlob { get; set; }
        public byte Status { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
