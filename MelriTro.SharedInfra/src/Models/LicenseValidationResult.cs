/*
 * Outcome of a license validation: validity and maintenance flags, a message and a response, and
 * license, product, version and capability details as text.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class LicenseValidationResult
    {
        public bool IsValid { get; set; }

        public string Message { get; set; }

        public string LicenseCode { get; set; }

        public string CRMLicenseId { get; set; }

        public string LicenseType { get; set; }

        public bool IsMaintenanceValid { get; set; }

        /// <summary>
        /// Non-nullable, so an unset result carries DateTime.MinValue.
        /// </summary>
        public DateTime LicenseValidationInstance { get; set; }

        public string ClientLoginLease { get; set; }

        public string LicenseValidationId { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// Held as a long; it is 0 when unset.
        /// </summary>
        public long ExistingSessionsCount { get; set; }

        public string UserFirstName { get; set; }

        public string CreationVersion { get; set; }

        public string LatestVersion { get; set; }

        /// <summary>
        /// CustomValues, Capabilities and CapabilityWeight are plain strings, and this class
        /// imposes no format on them.
        /// </summary>
        public string CustomValues { get; set; }

        public string ResponseCode { get; set; }

        public LicenseValidationResponse Response { get; set; }

        public string Capabilities { get; set; }

        public string SiteCollectionGUID { get; set; }

        public string CapabilityWeight { get; set; }
    }
}
