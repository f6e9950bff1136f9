/*
 * Describes one file inside a script record with its name, order, SAP object and recording
 * settings, plus links to its content blob and its owning script record.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities
{
    public class FR_MetaInfo_ScriptFiles
    {
        public System.Guid Id { get; set; }
        public short Version { get; set; }
        public bool IsLatest { get; set; }

        [Required]
        [StringLength(255)]
        public string FileName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable FileID lets a metadata row exist without a blob.
        /// </summary>
        public Nullable<System.Guid> FileID { get; set; }
        public string SAPObject { get; set; }
        public string ClientData { get; set; }
        public Nullable<byte> DataSource { get; set; }
        public Nullable<byte> RecordingMode { get; set; }
        public System.Guid ScriptId { get; set; }
        /// <summary>
        /// Nullable, so a file without an order value carries null rather than a default position.
        /// </summary>
        public Nullable<int> ScriptOrder { get; set; }
        public Nullable<byte> BlobType { get; set; }
        public virtual FR_FileBlob_ScriptFiles FR_FileBlob_ScriptFiles { get; set; }
        public virtual FR_FileInfo_ScriptFiles FR_FileInfo_ScriptFiles { get; set; }

    }
}
