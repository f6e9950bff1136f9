/*
 * Holds a solution row with its library, process count and favorite flag; the flag keeps the
 * lowercase name isFavorite.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class AppSolutionsWithProcessCountModel
    {
        public string SolutionName { get; set; }

        public Guid LibraryId { get; set; }

        public Guid SolutionId { get; set; }

        public int ProcessCount { get; set; }

        public string LibraryName { get; set; }

        public bool isFavorite { get; set; }
    }
}
