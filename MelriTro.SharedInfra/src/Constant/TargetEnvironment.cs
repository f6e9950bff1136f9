/*
 * Target environment names, each constant's value equal to its member name.
 */
namespace MelriTro.SharedInfra.Constant
{
    public struct TargetEnvironment
    {
        public const string EnterpriseOnCloud = "EnterpriseOnCloud";
        public const string EnterpriseOnPremise = "EnterpriseOnPremise";
        public const string Connect = "Connect";
        public const string ConnectOnPremise = "ConnectOnPremise";
    }
}
