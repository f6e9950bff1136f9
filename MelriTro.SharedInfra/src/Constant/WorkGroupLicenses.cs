/*
 * License names as display strings with spaces, such as "Workgroup Studio" and "Runner Studio".
 */
namespace MelriTro.SharedInfra.Constant
{
    public struct WorkGroupLicenses
    {
        public const string WorkgroupStudio = "Workgroup Studio";
        public const string RunnerStudio = "Runner Studio";
        public const string Central = "Central";
    }
}
