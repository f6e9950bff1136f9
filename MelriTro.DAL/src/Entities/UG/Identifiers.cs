/*
 * Entity Framework entity for UG_Identifiers rows, each pairing a public, a private and a public
 * XML identifier under one Guid key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities.UG
{
    [Table("UG_Identifiers")]
    public  class Identifiers
    {
        [Key]
        public Guid Id { get; set; }
        public string PublicIdentifier { get; set; }
        public string PrivateIdentifier{ get; set; }
        public string PublicXmlIdentifier{ get; set; }
    }
}
