/*
 * Request that pairs a tenant id with a user id, both marked required.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class TenantUser_Model
    {
        [Required]
        public Guid TenantId { get; set; }

        [Required]
        public Guid UserId { get; set; }
    }
}
