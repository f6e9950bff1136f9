/*
 * Maps a user's favorite to the Favorites table; ObjectId and UserId together form the key, so
 * each user can mark a given object only once.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities
{
    [Table("Favorites")]
    public class Favorites
    {
        [Key]
        [Column(Order = 1)]
        public Guid ObjectId { get; set; }
        public short ObjectType { get; set; }
        [Key]
        [Column(Order = 2)]
        public Guid UserId { get; set; }
        public Guid TenantId { get; set; }
    }
}
