/*
 * Holds one form file's raw bytes, with its name, type, version and the tenant, teamspace and
 * solution it belongs to.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class FormFile
    {
        public Guid FormId { get; set; }
        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
        /// <summary>
        /// Version is Int32 here, whereas DataFile, InputFile and SolutionFile use Int16.
        /// </summary>
        public Int32 Version { get; set; }
        public Guid SolutionID { get; set; }
        public String Type { get; set; }

        public String FileName { get; set; }

        public byte[] FileContent { get; set; }

        public DateTime CreationDate { get; set; }

        public Guid CreatedBy { get; set; }
    }
}
