/*
 * Running 0, Close 1, Error 2 and Unknown 3, so Running is the default.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum EnumInfraSubState
    {
       Running,
       Close,
       Error,
       Unknown
    }
}
