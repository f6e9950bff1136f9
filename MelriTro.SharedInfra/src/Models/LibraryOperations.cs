/*
 * Library input models: NewLibraryPut holds the editable fields, and NewLibraryPost adds the
 * required library type.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Constant;

namespace MelriTro.SharedInfra.Models
 {
    public class NewLibraryPost : NewLibraryPut
    {

        [Required]
        [EnumDataType(typeof(LibraryType))]
        public LibraryType Type { get; set; }
    }

    public class NewLibraryPut
    {

        [Required]
        public string Name { get; set; }

        [Required]
        public string Description { get; set; }

        /// <summary>
        /// Starts as true unless a value is set.
        /// </summary>
        public bool Versioning { get; set; } = true;

        public Constant.WorkFlowType workFlowType { get; set; }

    }
}
