using System;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// Class defined to hold the license details of the current user
    /// </summary>  
    public class MyInfoLicenseModel
    {
        /// <summary>
        /// Unlike GetLicenseModel, this class has no key attribute, so it cannot serve as an OData
        /// entity set on its own.
        /// </summary>
        public Guid LicenseId { get; set; }
        public string ProductName { get; set; }
        public string Module { get; set; }
        public Guid ProductId { get; set; }
        public Guid LicenseTypeId { get; set; }
        /// <summary>
        /// Status is a bool here, while GetLicenseModel keeps it as a string, so a mapping between
        /// the two has to convert it.
        /// </summary>
        public bool Status { get; set; }
        /// <summary>
        /// License name can be CAPACITY-xxx, MOVE-xxx or PDMS
        /// </summary>
        public string LicenseName { get; set; }
        /// <summary>
        /// It can hold Named User or Concurrent User value
        /// </summary>
        public string LicenseType { get; set; }
        /// <summary>
        /// Capabilities are carried as one raw string; this model does no parsing of it.
        /// </summary>
        public string CapabilityString { get; set; }
        /// <summary>
        /// BaseVersion is the latest major in SM2SP, and in PDMS 1.0
        /// </summary>
        public string BaseVersion { get; set; }
        /// <summary>
        /// LatestVersion can be a minor or hotfix release.
        /// </summary>
        public string LatestVersion { get; set; }
        /// <summary>
        /// isBlocked can be either true or false, License should be blocked if a license is expired.
        /// </summary>
        public bool IsBlocked { get; set; }
        /// <summary>
        /// Non-nullable, so "blank" for a named user can only be shown as DateTime.MinValue or a
        /// similar default, never as null.
        /// </summary>
        public DateTime ExpiryDate { get; set; }
        /// <summary>
        /// Note We're only supporting named user for now MaintenanceExpDate should be blank if it is named user
        /// </summary>
        public DateTime MaintenanceExpDate { get; set; }
    }
}
