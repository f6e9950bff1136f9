/*
 * Key names held as constants in a struct with no instance data, each equal to its member name;
 * UserName shares its value with InternalLicenseMetadataKeys.UserName.
 */
namespace MelriTro.SharedInfra.Constant
{
    public struct LicenseValidationResultCustomValues
    {
        public const string PrivacyOption = "PrivacyOption";
        public const string PrivacyOptionValue = "PrivacyOptionValue";
        public const string IsSecureMode = "IsSecureMode";
        public const string OnPremiseInstall = "OnPremiseInstall";
        public const string CustomMetadata = "CustomMetadata";
        public const string CustomMetadataSeparator = "CustomMetadataSeparator";
        public const string UserName = "UserName";
    }
}
