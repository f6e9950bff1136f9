/*
 * Defines two solution rows with task counts. The second adds a nullable byte library type and a
 * non-nullable ProcessDataItemType byte that defaults to 0 when it is not set.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class AppSolutionsWithTaskCountModel
    {
        public string SolutionName { get; set; }

        public Guid LibraryId { get; set; }

        public Guid SolutionId { get; set; }

        public int TaskCount { get; set; }

        public string LibraryName { get; set; }

        public bool IsFavorite { get; set; }
    }

    public class AppSolutionsWithTaskCountandProcessTypeModel
    {
        public string SolutionName { get; set; }

        public Guid LibraryId { get; set; }

        public Guid SolutionId { get; set; }

        public int TaskCount { get; set; }

        public string LibraryName { get; set; }

        public Nullable<byte> LibraryType { get; set; }

        public byte ProcessDataItemType { get; set; }
    }
}
