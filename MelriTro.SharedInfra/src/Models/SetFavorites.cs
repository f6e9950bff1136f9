/*
 * Names an object to mark as a favourite by its id and favourites type; both members are required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class SetFavorites
    {
        [Required]
        public Guid ObjectId { get; set; }
        [Required]
        public EnumFavourites ObjectType { get; set; }
    }

}
