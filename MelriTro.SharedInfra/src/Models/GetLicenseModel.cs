/*
 * Read model for one license row, joining product, license type, assignee and status details.
 * LicenseId carries the Key attribute, so OData or entity mapping treats it as the row identity.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// Class defined to hold the license details
    /// </summary>  
    public class GetLicenseModel
    {
        [System.ComponentModel.DataAnnotations.Key]
        public Guid LicenseId { get; set; }
        /// <summary>
        /// Nullable, so a license that no user holds can still be listed.
        /// </summary>
        public Guid? UserId { get; set; }
        public string ProductName { get; set; }
        public System.Guid ProductId { get; set; }
        public string LicenseTypeName { get; set; }
        public Guid LicenseTypeId { get; set; }
        public string UserAndAdminName { get; set; }
        public string AssigneName { get; set; }
        public string Module { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public DateTime MaintenanceDate { get; set; }
        public string Status { get; set; }
        public long Moves { get; set; }
        public string CRMLicenseId { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
