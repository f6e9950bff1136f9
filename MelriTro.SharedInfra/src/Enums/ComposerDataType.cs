/*
 * Field data types numbered String 0, Integer 1, Bit 2, Date 3 and Decimal 4.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum ComposerDataType
    {
        String = 0,
        Integer = 1,
        Bit = 2,
        Date = 3,
        Decimal = 4
    }
}
