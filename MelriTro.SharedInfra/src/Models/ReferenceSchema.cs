/*
 * Holds the post and update shapes for reference schemas and data store solutions, with
 * DataSourceSchemaColumns as the column description they share. DataStoreSolutionPost and
 * ReferenceSchemaPost extend the Put classes defined with the dataset models, adding identity,
 * audit, file and column-list fields. GetSchemaPost and UpdateSchemaModel are read and update
 * shapes that also carry a column list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
 {
    /// <summary>
    /// Inherits Name, Description, the required nullable Scope and Category from
    /// DataStoreSolutionPut.
    /// </summary>
    public class DataStoreSolutionPost : DataStoreSolutionPut 
    {
        public Guid ScriptId { get; set; }
        public Guid TenantId { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public short Version { get; set; }
        /// <summary>
        /// FileBlob is raw bytes, and ScriptType here is a string, unlike the byte on
        /// ReferenceSchemaPost.
        /// </summary>
        public byte[] FileBlob { get; set; }
        public string ResultFileName { get; set; }
        public string ScriptType { get; set; }
        public ReferenceSchemaType SolutionType { get; set; }
        public string StartCell { get; set; }
        public string EndCell { get; set; }
        public int StartRow { get; set; }
        public List<DataSourceSchemaColumns> ReferenceSchema { get; set; }

    }
    public class ReferenceSchemaPost : ReferenceSchemaPut
    {
        public Guid ScriptId { get; set; }
        public String Scope { get; set; }
        public string Category { get; set; }
        public Guid TeamspaceId { get; set; }
        public Guid TenantId { get; set; }
        public EnumState State { get; set; }
        public string Status { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public short Version { get; set; }
        /// <summary>
        /// These nullable bools can each be true, false or unset.
        /// </summary>
        public bool? Autorun { get; set; }
        public bool? SystemPost { get; set; }
        public bool? Runnable { get; set; }
        public bool? RunnerRequired { get; set; }
        /// <summary>
        /// Starts as true, so a new post counts as latest unless a sender sets it to false.
        /// </summary>
        public bool IsLatest { get; set; } = true;
        public bool? Locked { get; set; }
        public byte ScriptType { get; set; }
        public List<DataSourceSchemaColumns> ReferenceSchema { get; set; }
    }

    public class DataSourceSchemaColumns
    {
        public string FieldName { get; set; }
        public string FieldType { get; set; }
        /// <summary>
        /// Nullable, so a column can come without a length.
        /// </summary>
        public int? FieldLength { get; set; }
        public string FieldDescription { get; set; }
        /// <summary>
        /// Starts as true and only becomes null if set explicitly.
        /// </summary>
        public bool? AllowNulls { get; set; } = true;
        public string MappedTo { get; set; }
        public DateTime? ModifiedTime { get; set; }
        public string Version { get; set; }
        public bool? CalculatedColumn { get; set; }
        public bool? IsVisible { get; set; }
        public bool? IsReadOnly { get; set; }
        public string FieldFormula { get; set; }
        public int Type { get; set; }
    }

    public class GetSchemaPost
    {
        public Guid id { get; set; }

        /// <summary>
        /// Scope, Status and ReferenceSchemaType are nullable bytes here, so an absent value stays
        /// distinct from 0.
        /// </summary>
        public byte? Scope { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public byte? Status { get; set; }

        public byte? ReferenceSchemaType { get; set; }

        public List<DataSourceSchemaColumns> DataStoreSchemaColumns { get; set; }

    }
    public class UpdateSchemaModel
    {
        public List<DataSourceSchemaColumns> ReferenceSchema { get; set; }
        /// <summary>
        /// FileBlob holds bytes, while TemplateFileBlob holds text.
        /// </summary>
        public byte[] FileBlob { get; set; }
        public string TemplateFileBlob { get; set; }

        public ReferenceSchemaType SolutionType { get; set; }

    }

    
}
