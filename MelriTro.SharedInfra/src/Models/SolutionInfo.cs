/*
 * Summarizes one library file: its teamspace, library name and type, identifier, title, store,
 * last modification and status.
 */
using MelriTro.SharedInfra.Constant;

using System;

namespace MelriTro.SharedInfra.Models
{
    public class SolutionInfo
    {
        public Guid TeamspaceId { get; set; }
        public string LibraryName { get; set; }
        public LibraryType libraryType { get; set; }
        public Guid FileId { get; set; }
        public string Title { get; set; }
        public Guid StoreId { get; set; }
        public DateTime? ModifiedDate { get; set; }
        /// <summary>
        /// Nullable raw byte; no enum type is attached here.
        /// </summary>
        public byte? Status { get; set; }
    }
}
