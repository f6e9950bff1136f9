/*
 * Flat read model of a form in a solution, with its view settings, file name, library and composer
 * package ids.
 */
using System;

namespace MelriTro.DAL.Projections
{
    public class FormSolutionProjection
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public Guid SolutionId { get; set; }
        public string Description { get; set; }
        public DateTime? CreationDate { get; set; }
        public bool HasZenteVexPreProcessView { get; set; }
        public string DefaultViewName { get; set; }
        public Guid ComposerPkgId { get; set; }
        public string FileName { get; set; }
        public Guid LibraryId { get; set; }
        /// <summary>
        /// Favorite is typed as a Guid, not a bool.
        /// </summary>
        public Guid Favorite { get; set; }
    }
}
