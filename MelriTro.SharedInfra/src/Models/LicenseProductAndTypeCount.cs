/*
 * Total and available license counts for one product and license type, given by both names and
 * ids.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class LicenseProductAndTypeCount
    {
        public string ProductName { get; set; }
        public string LicenseTypeName { get; set; }
        public int TotalLicenseCount { get; set; }
        public int AvailableLicenseCount { get; set; }
        public Guid ProductId { get; set; }
        public Guid LicenseTypeId { get; set; }
    }
}
