/*
 * Request body that names the user and the license to assign, both marked required.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class AssignLicenseModel
    {
        [Required]
        public Guid UserId { get; set; }

        [Required]
        public Guid LicenseId { get; set; }
    }
}
