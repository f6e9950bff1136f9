/*
 * DataFile 1 up to Teamspace 4, then L5_Teamspace 5.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum ItemLevel
    {
        DataFile=1,
        Solution,
        Library,
        Teamspace,
        L5_Teamspace = 5
    }
}
