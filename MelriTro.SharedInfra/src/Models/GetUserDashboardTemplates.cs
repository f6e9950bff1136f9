/*
 * Describes one dashboard template entry: the object id, its favourites object type, its name and
 * description, and its library type.
 */
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class GetUserDashboardTemplates
    {
        public System.Guid ObjectId { get; set; }

        public EnumFavourites ObjectType { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public LibraryType LibraryType { get; set; }
    }
}
