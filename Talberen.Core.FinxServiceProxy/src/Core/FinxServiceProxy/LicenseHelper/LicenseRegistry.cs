/*
 * Wraps a CryptoLicensing CryptoLicense bound to one storage mode and registry path.
 * FinxLicenseHelper uses it in order: remove the stored license, set the new code, save it, read
 * its user data and expiry, then add offline check-out data as custom info. The nested
 * LicensingData constants name those custom-info keys, and LicenseStatus is a flags enum that
 * GetStatus casts the library status into. Each instance owns its own CryptoLicense, so operations
 * act only on the path given to the constructor.
 */
using LogicNP.CryptoLicensing;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using Talberen.Common.Logging;

namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    /// <summary>
    /// Masks LNP registry
    /// </summary>
    public class LicenseRegistry
    {
        /// <summary>
        /// One license object per instance, configured in the constructor and used by every method.
        /// </summary>
        private CryptoLicense license = new CryptoLicense();
        public readonly string RegistryPath;
        public readonly LicenseStorageMode StorageMode;
        /// <summary>
        /// Key given to the library to validate license codes; every instance uses this same value.
        /// </summary>
        private const string ValidationKey = "AMAAMACDrwYsqA0T4SJC3ov9K9J7/F8MvY/dEhG2fcBRZKjRgPpCjPNkKmmzQJEy8vNnGuEDAAEAAQ==";

        /// <summary>
        /// Storage mode, path and validation key must be set before any load, save or remove call,
        /// which is why they are set here.
        /// </summary>
        public LicenseRegistry(LicenseStorageMode storageMode, string RegistryPath)
        {
            license.StorageMode = storageMode;
            license.RegistryStoragePath = RegistryPath;
            license.ValidationKey = ValidationKey;
        }

        /// <summary>
        /// Deletes the license stored at the configured path.
        /// </summary>
        public void RemoveLicense()
        {
            license.Remove();
        }

        public void AddLicense()
        {
            license.Save();
        }

        public void SetLicenseCode(string licenseCode)
        {
            license.LicenseCode = licenseCode;
        }

        /// <summary>
        /// Returns the library's result of loading the license from storage.
        /// </summary>
        public bool LicenseLoad()
        {
            return license.Load();
        }

        /// <summary>
        /// Parses the license user data on the given separator into key/value pairs.
        /// </summary>
        public Hashtable GetUserData(string separator)
        {
            return license.ParseUserData(separator);
        }

        /// <summary>
        /// Copies lease, user and product data into the license's custom info so it can be read
        /// back offline.
        /// </summary>
        public void SaveOfflineLicenseInfo(CheckedOutLicenseInfo CheckedOutLicenseInfo, LicenseSpecificInfo userLicenseInfo)
        {
            // Nothing is written unless the stored license loads; the method gives no signal in
            // that case.
            if (license.Load())
            {
                TalberenLogger.Instance.LogDebug("SaveLicenseOffline Start");
                // Records the save time as UTC text in the current culture's default format.
                license.SetCustomInfo(LicenseRegistry.LicensingData.LastDateTime, DateTime.UtcNow.ToString());
                license.SetCustomInfo(LicenseRegistry.LicensingData.ClientLoginLease, CheckedOutLicenseInfo.LeasePeriod);
                license.SetCustomInfo(LicenseRegistry.LicensingData.RemainingLeasePeriodInMin, CheckedOutLicenseInfo.RemainingLeasePeriod.ToString());
                license.SetCustomInfo(LicenseRegistry.LicensingData.UserName, CheckedOutLicenseInfo.UserName);
                license.SetCustomInfo(LicenseRegistry.LicensingData.UserDisplayName, CheckedOutLicenseInfo.UserFirstName);
                license.SetCustomInfo(LicenseRegistry.LicensingData.ServiceDownLeasePeriodInMin, CheckedOutLicenseInfo.ServiceDownLeasePeriod.ToString());
                license.SetCustomInfo(LicenseRegistry.LicensingData.RemainingServiceDownLeasePeriodInMin, CheckedOutLicenseInfo.RemainingServiceDownLeasePeriod.ToString());
                license.SetCustomInfo(LicenseRegistry.LicensingData.ValidationResultCustomValues, userLicenseInfo.ValidationResultCustomValues);
                license.SetCustomInfo(LicenseRegistry.LicensingData.Capabilities, userLicenseInfo.Capabilities);
                license.SetCustomInfo(LicenseRegistry.LicensingData.Separator, userLicenseInfo.Separator);
                license.SetCustomInfo(LicenseRegistry.LicensingData.CustomerName, CheckedOutLicenseInfo.CustomerName);
                license.SetCustomInfo(LicenseRegistry.LicensingData.SiteCollectionGUID, CheckedOutLicenseInfo.SiteCollectionGUID);
                license.SetCustomInfo(LicenseRegistry.LicensingData.CRMLicenseId, userLicenseInfo.CRMLicenseId);
                // Custom info is only persisted by this Save.
                license.Save();
                TalberenLogger.Instance.LogDebug("SaveLicenseOffline End");
            }
        }

        /// <summary>
        /// Casts the library status to the local enum, so the numeric values below must match the
        /// library's.
        /// </summary>
        public LicenseStatus GetStatus()
        {
            return (LicenseStatus)license.Status;
        }

        /// <summary>
        /// Returns what TryGetCustomInfo gives for the key; the initial empty string is replaced by
        /// the out argument.
        /// </summary>
        public string GetValue(string key)
        {
            var value = String.Empty;
            license.TryGetCustomInfo(key, out value);
            return value;
        }

        /// <summary>
        /// Same lookup, but lets the caller tell a missing key from a stored value.
        /// </summary>
        public bool GetValue(string key, out string value)
        {
            var success = license.TryGetCustomInfo(key, out value);
            return success;
        }

        /// <summary>
        /// Expiry read straight from the library; FinxLicenseHelper marks it as UTC.
        /// </summary>
        public DateTime DateExpires
        {
            get
            {
                return license.DateExpires;
            }
        }

        /// <summary>
        /// Commonly used data in license registry
        /// </summary>
        internal struct LicensingData
        {
            /// <summary>
            /// Key names for custom info; the key names equal their constant names, so stored data
            /// can be matched by name.
            /// </summary>
            public const string ClientLoginLease = "ClientLoginLease";
            public const string LastDateTime = "LastDateTime";
            public const string AddInsInfoAsString = "AddInsInfoAsString";
            public const string RemainingLeasePeriodInMin = "RemainingLeasePeriodInMin";
            public const string CheckedOutProduct = "CheckedOutProduct";
            public const string UserName = "UserName";
            public const string UserDisplayName = "UserDisplayName";
            public const string ServiceDownLeasePeriodInMin = "ServiceDownLeasePeriodInMin";
            public const string RemainingServiceDownLeasePeriodInMin = "RemainingServiceDownLeasePeriodInMin";
            public const string ValidationResultCustomValues = "ValidationResultCustomValues";
            public const string CRMLicenseId = "CRMLicenseId";
            public const string Capabilities = "Capabilities";
            public const string Separator = "Separator";
            public const string CustomerName = "CustomerName";
            public const string CreationVersion = "CreationVersion";
            public const string LatestVersion = "LatestVersion";
            public const string SiteCollectionGUID = "SiteCollectionGUID";
        }
        /// <summary>
        /// Flag values can combine, e.g. 24 means Expired (16) and MachineCodeInvalid (8); Valid is
        /// 0, so check it with == rather than HasFlag, which is true for 0 on any value.
        /// </summary>
        [Flags]
        public enum LicenseStatus
        {
            /// <summary>License valid</summary>
            Valid = 0,
            /// <summary>License not validated</summary>
            NotValidated = 1,
            /// <summary>Serial code not valid for current product</summary>
            SerialCodeInvalid = 2,
            /// <summary>Signature of license not valid</summary>
            SignatureInvalid = 4,
            /// <summary>Execution on invalid machine</summary>
            MachineCodeInvalid = 8,
            /// <summary>Expiration date exceeded</summary>
            Expired = 16,
            /// <summary>Trial or full usage mode failed</summary>
            UsageModeInvalid = 32,
            /// <summary>Activation failed</summary>
            ActivationFailed = 64,
            /// <summary>Usage days exceeded</summary>
            UsageDaysExceeded = 128,
            /// <summary>Unique usage days exceeded</summary>
            UniqueUsageDaysExceeded = 256,
            /// <summary>Maximum number of executions reached</summary>
            ExecutionsExceeded = 512,
            /// <summary>Evaluation period modified</summary>
            EvaluationlTampered = 1024,
            /// <summary>An error occurred while licensing your product</summary>
            GenericFailure = 2048,
            /// <summary>Maximum number of product instances reached</summary>
            InstancesExceeded = 4096,
            /// <summary>Maximum number of allowed runtime hours exceeded</summary>
            RunTimeExceeded = 8192,
            /// <summary>Maximum number of allowed cumulative runtime hours exceeded</summary>
            CumulativeRunTimeExceeded = 16384,
            /// <summary>Evaluation period expired</summary>
            EvaluationExpired = EvaluationlTampered | UsageDaysExceeded | UniqueUsageDaysExceeded | ExecutionsExceeded | RunTimeExceeded | CumulativeRunTimeExceeded,
            /// <summary>Service notification failed</summary>
            ServiceNotificationFailed = 32768,
            /// <summary>Entry assembly version failed</summary>
            HostAssemblyDifferent = 65536,
            /// <summary>Strong name verification failed</summary>
            StrongNameVerificationFailed = 131072,
            /// <summary>License has been deactivated</summary>
            Deactivated = 262144,
            /// <summary>Debugger is attached to application</summary>
            DebuggerDetected = 524288,
            /// <summary>Application is PreJIT/NGENed</summary>
            DomainInvalid = 1048576,
            /// <summary>Date rollback detected (when the license is configured to detect it)</summary>
            DateRollbackDetected = 2097152,
            /// <summary>Local time invalid (applicable only to certain storage modes)</summary>
            LocalTimeInvalid = 4194304,
            /// <summary>Licensing module tampered</summary>
            CryptoLicensingModuleTampered = 8388608,
            /// <summary>Remote session detected</summary>
            RemoteSessionDetected = 16777216,
            /// <summary>Every reason invalidating a license</summary>
            InValid = NotValidated | SignatureInvalid | MachineCodeInvalid | Expired | UsageModeInvalid | ActivationFailed | UsageDaysExceeded | UniqueUsageDaysExceeded | ExecutionsExceeded | EvaluationlTampered | GenericFailure | InstancesExceeded | RunTimeExceeded | CumulativeRunTimeExceeded | EvaluationExpired | ServiceNotificationFailed | HostAssemblyDifferent | StrongNameVerificationFailed | Deactivated | DebuggerDetected | DomainInvalid | DateRollbackDetected | LocalTimeInvalid | CryptoLicensingModuleTampered | RemoteSessionDetected
        }
    }
}
