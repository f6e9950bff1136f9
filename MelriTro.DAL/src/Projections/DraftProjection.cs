/*
 * Flat read model of a draft, pairing its own id, name, description and dates with the ids of its
 * data item, definition, solution, library and composer package.
 */
using System;

namespace MelriTro.DAL.Projections
{
    public class DraftProjection
    {
        public Guid Id { get; set; }
        public Guid DataItemId { get; set; }
        public Guid DefinitionId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DefDescription { get; set; }
        public DateTime CreationDate { get; set; }
        public bool HasZenteVexPreProcessView { get; set; }
        public string DefaultViewName { get; set; }
        /// <summary>
        /// Status is a raw byte code; no named states are defined here.
        /// </summary>
        public byte Status { get; set; }
        public Guid ComposerPkgID { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Guid SolutionId { get; set; }
        public string FileName { get; set; }
        public Guid LibraryId { get; set; }
    }
}
