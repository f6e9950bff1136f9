/*
 * Request for updating a user. Names, display name and email are required and length-checked,
 * while manager, groups, licenses, image bytes and locale settings are optional.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class UpdateUserModel
    {
        [Required]
        [StringLength(150)]
        public string FirstName { get; set; }

        [Required]
        [StringLength(150)]
        public string LastName { get; set; }

        [Required]
        [StringLength(300)]
        public string DisplayName { get; set; }

        [Required]
        [StringLength(500)]
        public string Email { get; set; }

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

        public Guid? ManagerId { get; set; }

        public List<Guid> GroupId { get; set; }

        public List<GetLicenseProductAndType> LicensesToAssign { get; set; }
        public byte[] Image { get; set; }
        /// <summary>
        /// LocaleId, TimezoneId and LanguageId may be null, so an omitted value arrives as null
        /// rather than 0.
        /// </summary>
        public int? LocaleId { get; set; }
        public int? TimezoneId { get; set; }
        public int? LanguageId { get; set; }

        /// <summary>
        /// Must be a defined EnumDeveloperProficiency value; the default 0 passes only if the enum
        /// defines a member for it.
        /// </summary>
        [EnumDataType(typeof(EnumDeveloperProficiency))]
        public EnumDeveloperProficiency DeveloperProficiency { get; set; }
    }
}
