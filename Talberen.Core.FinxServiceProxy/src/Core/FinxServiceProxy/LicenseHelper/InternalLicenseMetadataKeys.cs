/*
 * Declares the string keys for license metadata fields; each constant's value equals its own name.
 */
namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    /// <summary>
    /// Holds only constants, so callers read keys as InternalLicenseMetadataKeys.UserName without
    /// creating an instance.
    /// </summary>
    internal struct InternalLicenseMetadataKeys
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

        public const string CustomMetadata = "CustomMetadata";

        /// <summary>
        /// Like the others, this is a key name, not the separator text itself.
        /// </summary>
        public const string CustomMetadataSeparator = "CustomMetadataSeparator";
    }
}
