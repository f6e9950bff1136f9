/*
 * Holds the raw bytes of a solution file under a FileID key, linked to the composer package rows
 * that reference it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.DAL.Entities
{
    public class FR_FileBlob_SolutionFiles
    {
        public FR_FileBlob_SolutionFiles()
        {
            // Initialized empty so the collection is never null on a new instance.
            this.FR_FileInfo_ComposerPkg = new HashSet<FR_FileInfo_ComposerPkg>();
        }

        [Key]
        public Guid FileID { get; set; }
        public byte[] FileContent { get; set; }

        public virtual ICollection<FR_FileInfo_ComposerPkg> FR_FileInfo_ComposerPkg { get; set; }
    }
}
