/*
 * Holds the two string values for a license's assignment status.
 */
namespace MelriTro.SharedInfra
{
    public class LicenseStatus
    {
        public const string Assigned = "Assigned";
        public const string UnAssigned = "UnAssigned";

    }
}
