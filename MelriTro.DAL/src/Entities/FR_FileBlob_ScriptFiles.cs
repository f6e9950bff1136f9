/*
 * Holds a script file's raw bytes under a FileID key, and several script metadata rows may refer
 * to the same blob.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.DAL.Entities
{
    public class FR_FileBlob_ScriptFiles
    {
        public FR_FileBlob_ScriptFiles()
        {
            // Empty set, so callers can add metadata rows straight away.
            this.FR_MetaInfo_ScriptFiles = new HashSet<FR_MetaInfo_ScriptFiles>();
        }

        [Key]
        public Guid FileID { get; set; }
        public byte[] FileContent { get; set; }

        public virtual ICollection<FR_MetaInfo_ScriptFiles> FR_MetaInfo_ScriptFiles { get; set; }
    }
}
