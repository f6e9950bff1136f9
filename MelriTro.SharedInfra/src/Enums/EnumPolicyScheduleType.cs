/*
 * Byte values Standard 1 to Monthly 3, then the explicit Predefined 4, Day 5 and Date 6.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum EnumPolicyScheduleType : byte
    {
        Standard = 1,
        Weekly,
        Monthly,
        Predefined = 4,
        Day = 5,
        Date = 6
    }
}
