/*
 * Running is 0, Close 1 and Error 2; Unknown takes 3 implicitly.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum EnumInfraSubState
    {
        Running = 0,
        Close = 1,
        Error = 2,
        Unknown
    }
}
