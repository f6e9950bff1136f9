/*
 * Entity Framework entity for signing key bytes, keyed by TenantId and KeyName together, so each
 * tenant holds at most one value per key name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities.UG
{
    [Table("SigningKeys")]
    public  class SigningKeys
    {
        [Key]
        [Column(Order = 0)]
        public Guid TenantId { get; set; }
        [Key]
        [Column(Order = 1)]
        public string KeyName { get; set; }
        public byte[] KeyValue { get; set; }
    }
}
