/*
 * Stores per-tenant identity settings as key/value pairs. All three columns form the key, so one
 * tenant can hold the same Key with several Values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities.UG
{
    [Table("IdentityConfiguration")]
    public class IdentityConfiguration
    {

        [Key]
        [Column(Order = 0)]
        public Guid TenantId { get; set; }

        [Key]
        [Column(Order = 1)]
        public string Key { get; set; }

        [Key]
        [Column(Order = 2)]
        public string Value { get; set; }
    }
}
