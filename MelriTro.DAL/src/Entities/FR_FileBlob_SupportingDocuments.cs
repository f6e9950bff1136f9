/*
 * Keeps supporting document content as raw bytes under a FileID key, apart from the supporting
 * document rows that reference it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.DAL.Entities
{
    public class FR_FileBlob_SupportingDocuments
    {
        public FR_FileBlob_SupportingDocuments()
        {
            // Empty set, so navigation code never meets null on a new blob.
            this.FR_FileInfo_SupportingDocuments = new HashSet<FR_FileInfo_SupportingDocuments>();
        }

        [Key]
        public Guid FileID { get; set; }
        public byte[] FileContent { get; set; }

        public virtual ICollection<FR_FileInfo_SupportingDocuments> FR_FileInfo_SupportingDocuments { get; set; }
    }
}
