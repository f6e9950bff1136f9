/*
 * Data holder for a favourite item: name, id, description and its EnumFavourites kind.
 */
using System;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models.FR
{
    public class FavoriteTemplates
    {
        public string Name { get; set; }

        public Guid ItemId { get; set; }

        public string Description { get; set; }

        public EnumFavourites Type { get; set; }
    }
}
