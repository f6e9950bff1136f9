/*
 * Defines one shared multi-character separator string for data connection values.
 */
namespace MelriTro.SharedInfra.Constant
{
    public struct DataConnectionConstants
    {
        public const string Separator = ",###,";
    }
}
