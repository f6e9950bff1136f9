/*
 * Infrastructure resource kinds with explicit values 0 to 4.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum EnumInfraResourceType
    {
        WebServer = 0,
        SQL = 1,
        Queue = 2,
        Worker = 3,
        Scheduler = 4
    }
}
