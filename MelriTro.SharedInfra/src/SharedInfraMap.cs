/*
 * Builds one AutoMapper mapper that converts DAL Databases entities to DatabaseModel and exposes
 * it through a public static field.
 */
using AutoMapper;
using MelriTro.DAL;

namespace MelriTro.SharedInfra
{
    public static class SharedInfraMap
    {
        public static IMapper mapper = null;

        /// <summary>
        /// The static constructor runs before the class is first used, so mapper is set before any
        /// caller reads it.
        /// </summary>
        static SharedInfraMap()
        {
            AutoMapUGModelToEntity();
        }

        public static void AutoMapUGModelToEntity()
        {
            // documentation: https://docs.automapper.org/en/stable/Configuration.html

            MapperConfiguration config = new MapperConfiguration(cfg =>
            {
                // Members are matched by name, and DatabaseModel properties with no matching
                // source member stay at their defaults.
                cfg.CreateMap<Databases, DatabaseModel>();
            });
            mapper = config.CreateMapper();
        }
    }
}
