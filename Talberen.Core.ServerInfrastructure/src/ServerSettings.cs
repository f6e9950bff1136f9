/*
 * Keeps the current engine type in one shared static property.
 */
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;


namespace Talberen.Core.ServerInfrastructure
{
    public static class ServerSettings
    {
        public static EngineType CurrentEngine { get; set; }
    }
}
