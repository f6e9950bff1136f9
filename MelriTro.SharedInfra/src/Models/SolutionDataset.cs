/*
 * Defines the input shapes for solution datasets and the Put bases that the reference schema and
 * data store solution posts extend. Each Post adds identity, ownership and creation fields to the
 * editable fields of its Put.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
 {
    public class SolutionDatasetPost : SolutionDatasetPut
    {
        public Guid DatasetId { get; set; }
        public Guid TeamspaceId { get; set; }
        public Guid TenantId { get; set; }
        public Guid LibraryId { get; set; }
        public int Type { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    public class ReferenceSchemaPut
    {
        [Required]
        public string FileName { get; set; }

        [Required]
        public string Description { get; set; }

        public string TemplateFileBlob { get; set; }
        public string SheetName { get; set; }
    }

    public class DataStoreSolutionPut
    {

        [Required]
        public string Name { get; set; }

        [Required]
        public string Description { get; set; }

        /// <summary>
        /// Nullable so that [Required] can catch an absent scope, since a plain byte would default
        /// to 0 and pass.
        /// </summary>
        [Required]
        public byte? Scope { get; set; }

        public string Category { get; set; }
    }

    public class SolutionDatasetPut
    {
        [Required]
        public string Name { get; set; }

        [Required]
        public string Description { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }

        /// <summary>
        /// State is a plain int with no range check here.
        /// </summary>
        public int State { get; set; }

    /// <summary>
    /// Null unless the sender includes a schema.
    /// </summary>
    public List<DataSourceSchemaColumns> SolutionDatasetSchema { get; set; }

    }
}
