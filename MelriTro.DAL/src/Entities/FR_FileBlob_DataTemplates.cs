/*
 * Holds a data template file's raw bytes under a FileID key, apart from the version rows that
 * point at it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.DAL.Entities
{
    public class FR_FileBlob_DataTemplates
    {
        public FR_FileBlob_DataTemplates()
        {
            // Starts empty, so a new blob's collection is never null.
            this.FR_FileInfo_DataTemplates = new HashSet<FR_FileInfo_DataTemplates>();
        }

        [Key]
        public Guid FileID { get; set; }

        public byte[] FileContent { get; set; }

        public virtual ICollection<FR_FileInfo_DataTemplates> FR_FileInfo_DataTemplates { get; set; }
    }
}
