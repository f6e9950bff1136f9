/*
 * Profile update with length-checked text fields. Unlike UpdateUserModel it has no email, manager,
 * groups or licenses, and Image is a string of at most 500 characters rather than bytes.
 */
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class UpdatePersonalUserModel
    {
        [StringLength(150)]
        public string FirstName { get; set; }

        /// <summary>
        /// The last name is required here, while the first name is optional.
        /// </summary>
        [Required]
        [StringLength(150)]
        public string LastName { get; set; }

        [Required]
        [StringLength(300)]
        public string DisplayName { get; set; }

        [StringLength(256)]
        public string Department { get; set; }

        [StringLength(256)]

        public string Designation { get; set; }

        [StringLength(10)]
        public string Prefix { get; set; }

        [StringLength(10)]
        public string Suffix { get; set; }

        [StringLength(500)]
        public string SecondaryEmail { get; set; }

        [StringLength(500)]
        public string Image { get; set; }


        public int? LocaleId { get; set; }
        public int? TimezoneId { get; set; }
        public int? LanguageId { get; set; }
    }
}
