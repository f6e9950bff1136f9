/*
 * Wraps one user name that must be non-blank.
 */
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class ValidUsername
    {
        [Required]
        public string Username { get; set; }
    }
}
