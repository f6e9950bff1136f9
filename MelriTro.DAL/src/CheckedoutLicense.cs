/*
 * Holds the outcome of a license check as a plain property bag: validity and block flags, expiry
 * and maintenance dates, message text and error code, the product and tenant it applies to, and
 * session, privacy and capability values. It has no mapping attributes and no behavior, so every
 * value is set and read by the code that uses it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Xml.Serialization;

namespace MelriTro.DAL
{
    /// <summary>
    ///  FINX LICENSE Model
    /// </summary>
    public class CheckedoutLicense
    {
        public Guid LicenseID { get; set; }
        public string CRMLicenseId { get; set; }
        public bool IsValid { get; set; }
        public string LicenseCode { get; set; }
        /// <summary>
        /// Both dates are nullable, so a license can carry no expiry or maintenance date at all,
        /// and a caller must check HasValue before comparing them.
        /// </summary>
        public DateTime? Expirydate { get; set; }
        public DateTime? MaintenanceDate { get; set; }
        public bool IsBlocked { get; set; }
        public string MessageText { get; set; }
        public string ErrorCode { get; set; }
        public string ProductName { get; set; }
        public Guid ProductId { get; set; }
        public Guid TenantId { get; set; }
        public string ClientLoginLease { get; set; }
        public string CreationVersion { get; set; }
        public string LatestVersion { get; set; }
        public string FirstName { get; set; }
        public string ClientMessages { get; set; }
        public long ExistingSessionCount { get; set; }
        public string PrivacyOption { get; set; }
        public long PrivacyOptionValue { get; set; }
        public bool IsSecureMode { get; set; }
        public string CustomMetadata { get; set; }
        public string Capabilities { get; set; }
        public char LicensedProductNamesSeperator { get; set; }
        public string SiteCollectionGUID { get; set; }
        public long  CapabilityWeight{ get; set; }
    }
}
