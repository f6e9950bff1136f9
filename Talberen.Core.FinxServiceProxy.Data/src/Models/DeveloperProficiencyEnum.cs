/*
 * Levels run from 1 to 3; the default value 0 names no member.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum DeveloperProficiencyEnum
    {
        Basic = 1,
        Standard = 2,
        Advanced = 3
    }
}
