/*
 * Request body for creating a user, checked with data annotations. Display name, email and user
 * name are required, each annotated string has a maximum length, and group ids, licenses and a
 * manager are optional.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class CreateUserModel
    {
        [StringLength(150)]
        public string FirstName { get; set; }

        [StringLength(150)]
        public string LastName { get; set; }

        [Required]
        [StringLength(300)]
        public string DisplayName { get; set; }

        [Required]
        [StringLength(500)]
        public string Email { get; set; }

        [Required]
        [StringLength(500)]
        public string UserName { get; set; }

        public string Department { get; set; }

        [StringLength(10)]
        public string Prefix { get; set; }

        [StringLength(10)]
        public string Suffix { get; set; }

        [StringLength(500)]
        public string SecondaryEmail { get; set; }

        public string Designation { get; set; }

        public Guid? ManagerId { get; set; }

        public List<Guid> GroupId { get; set; }
        
        public List<GetLicenseProductAndType> LicensesToAssign { get; set; }

        /// <summary>
        /// The value must be a defined member of EnumDeveloperProficiency; a numeric value outside
        /// the enum fails validation.
        /// </summary>
        [EnumDataType(typeof(EnumDeveloperProficiency))]
        public EnumDeveloperProficiency DeveloperProficiency { get; set; }
    }
}
