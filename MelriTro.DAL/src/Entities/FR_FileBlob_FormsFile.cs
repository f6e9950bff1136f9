using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities
{
    /// <summary>
    /// A file of a form solution (manifest, views, schema...), stored per form and file name.
    /// </summary>
    [Table("FR_FileBlob_FormsFile")]
    public class FR_FileBlob_FormsFile
    {
        [Key, Column(Order = 0)]
        public Guid FormId { get; set; }
        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
        public Int32 Version { get; set; }
        public Guid SolutionID { get; set; }
        public String Type { get; set; }

        [Key, Column(Order = 1)]
        public String FileName { get; set; }

        public byte[] FileContent { get; set; }

        public DateTime CreationDate { get; set; }

        public Guid CreatedBy { get; set; }
    }
}
