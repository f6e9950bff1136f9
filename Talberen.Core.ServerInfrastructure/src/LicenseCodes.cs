/*
 * License outcomes; success is 0, so default(LicenseCodes) reads as success.
 */
namespace Talberen.Core.ServerInfrastructure
{
    public enum LicenseCodes
    {
        success,
        blocked,
        expired,
        reviewer
    }
}
