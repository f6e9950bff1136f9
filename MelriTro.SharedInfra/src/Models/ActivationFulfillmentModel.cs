/*
 * Request body that pairs a required activation code with a required license admin id; Description
 * is optional and has no validation.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class ActivationFulfillmentModel
    {
        [Required]
        public string ActivationCode { get; set; }

        [Required]
        public Guid LicenseAdminId { get; set; }
        public string Description { get; set; }
    }

}
