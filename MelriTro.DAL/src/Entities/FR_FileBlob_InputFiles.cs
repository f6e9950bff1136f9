/*
 * Stores input file bytes under a FileID key, and the constructor gives FR_FileInfo_InputFiles an
 * empty HashSet so a newly built blob starts with no linked info rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.DAL.Entities
{
    public class FR_FileBlob_InputFiles
    {
        public FR_FileBlob_InputFiles()
        {
            FR_FileInfo_InputFiles = new HashSet<FR_FileInfo_InputFiles>();
        }

        [Key]
        public Guid FileID { get; set; }
        public byte[] FileContent { get; set; }

        public virtual ICollection<FR_FileInfo_InputFiles> FR_FileInfo_InputFiles { get; set; }
    }
}
