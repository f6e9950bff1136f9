/*
 * Body for creating a title: a required name of up to 250 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace MelriTro.SharedInfra.Models
{
    public class TitlePost
    {
        [Required]
        [StringLength(250)]
        public string Name { get; set; }
    }
}
