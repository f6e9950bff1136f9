/*
 * License metadata key names, each value equal to its member name. Product, Features, Version,
 * LicenseType and ExpiryDate hold the same strings as the XMLTags members of those names, and
 * UserName matches LicenseValidationResultCustomValues.UserName.
 */
namespace MelriTro.SharedInfra.Constant
{
    public struct InternalLicenseMetadataKeys
    {
        public const string UserName = "UserName";
        public const string Product = "Product";
        public const string Features = "Features";
        public const string Version = "Version";
        public const string Company = "Company";
        public const string MaintenanceDate = "MaintenanceDate";
        public const string LicenseType = "LicenseType";
        public const string CreationVersion = "CreationVersion";
        public const string LatestVersion = "LatestVersion";
        public const string ExpiryDate = "ExpiryDate";
    }
}
