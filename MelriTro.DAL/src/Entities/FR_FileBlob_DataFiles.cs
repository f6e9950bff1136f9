/*
 * Keeps a data file's content as a byte array keyed by FileID; the constructor starts
 * FR_FileInfo_DataFiles as an empty HashSet, so a new instance has no info rows rather than null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.DAL.Entities
{
    public class FR_FileBlob_DataFiles
    {
        public FR_FileBlob_DataFiles()
        {
            FR_FileInfo_DataFiles = new HashSet<FR_FileInfo_DataFiles>();
        }

        [Key]
        public Guid FileID { get; set; }
        public byte[] FileContent { get; set; }

        public virtual ICollection<FR_FileInfo_DataFiles> FR_FileInfo_DataFiles { get; set; }
    }
}
