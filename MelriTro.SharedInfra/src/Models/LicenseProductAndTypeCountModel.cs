/*
 * Summary for one product and license type pair: total and available license counts, the two ids,
 * and a flag showing whether a license is assigned.
 */
using System;
namespace MelriTro.SharedInfra.Models
{
    public class LicenseProductAndTypeCountModel
    {
        public string ProductName { get; set; }
        public string LicenseTypeName { get; set; }
        public int TotalLicenseCount { get; set; }
        public int AvailableLicenseCount { get; set; }
        public Guid ProductId { get; set; }
        public Guid LicenseTypeId { get; set; }
        public bool IsAssigned { get; set; }
    }
}
