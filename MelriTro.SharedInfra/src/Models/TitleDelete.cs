/*
 * Names a title to delete; the name must be non-blank and at most 250 characters long.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace MelriTro.SharedInfra.Models
{
    public class TitleDelete
    {
        [Required]
        [StringLength(250)]
        public string Name { get; set; }
    }
}
