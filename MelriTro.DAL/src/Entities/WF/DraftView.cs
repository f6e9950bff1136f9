/*
 * Read model over the DraftView source: a draft combined with its definition, solution, library
 * and file details, so that one row carries the draft and its related data.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities.WF
{
    [Table("DraftView")]
    public class DraftView
    {
        /// <summary>
        /// No Key attribute is set here; the name Id alone makes it the key under Entity Framework
        /// conventions.
        /// </summary>
        public Guid Id { get; set; }
        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
        public string Name { get; set; }
        public Guid DataItemId { get; set; }
        public Guid ProcDefId { get; set; }
        public Guid SolutionId { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreationDate { get; set; }
        public Guid DefinitionId { get; set; }
        public string Description { get; set; }
        public string DefDescription { get; set; }
        public byte Status { get; set; }
        public int Version { get; set; }
        public bool HasZenteVexPreProcessView { get; set; }        
        public string DefaultViewName { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Guid UserId { get; set; }
        public Guid ScriptSolutionId { get; set; }
        public string FileName { get; set; }
        public Guid LibraryId { get; set; }

    }
}
