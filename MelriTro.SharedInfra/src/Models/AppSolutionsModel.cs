/*
 * Defines two read models for listing data. One is a library with its number of solutions and its
 * LibraryType enum value. The other is a solution with its library, process count, favorite flag
 * and a nullable byte library type.
 */
using System;
using MelriTro.SharedInfra.Constant;

namespace MelriTro.SharedInfra.Models
{
    public class LibrariesWithSolutionsCountModel
    {
        public string Name { get; set; }

        public Guid Id { get; set; }

        public LibraryType Type { get; set; }

        public int SolutionsCount { get; set; }
    }

    public class AppSolutionsWithDataItemCountModel
    {
        public string SolutionName { get; set; }

        public Guid LibraryId { get; set; }

        public string LibraryName { get; set; }

        public Guid SolutionId { get; set; }

        public int ProcessCount { get; set; }

        public bool Favorite { get; set; }

        public byte? LibraryType { get; set; }
    }
}
