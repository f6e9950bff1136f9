/*
 * Byte values Transaction 1 and Query 2, the same numbers ProcessDataItemType uses.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum EnumPolicyType : byte
    {
        Transaction = 1,
        Query = 2
    }
}
