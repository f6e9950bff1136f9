/*
 * EF mapping of the UsersFavoritesView view. The composite key, SolutionId first and then UserId,
 * makes each user and solution pair one entity, and EF treats rows sharing both values as the same
 * object.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace MelriTro.DAL.Entities
{
    [Table("UsersFavoritesView")]
    public class UsersFavorites
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public short ObjectType { get; set; }
        [Key, Column(Order = 0)]
        public Guid SolutionId { get; set; }
        [Key, Column(Order = 1)]
        public Guid UserId { get; set; }
        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
        public short LibraryType { get; set; }
    }
}
