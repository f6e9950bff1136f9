/*
 * Log severities numbered 1 to 4; no member has the value zero.
 */
namespace Talberen.Core.ServerInfrastructure
{
    public enum LoggingEventType
    {
        Debug = 1,
        Information,
        Warning,
        Error
    }
}
