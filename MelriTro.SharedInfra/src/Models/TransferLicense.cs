/*
 * Groups a user name with a list of GetLicenseModel items and a LicenseProductAndTypeCountModel
 * sequence, each null unless set.
 */
using System.Collections.Generic;

namespace MelriTro.SharedInfra.Models
{
    public class TransferLicense
    {
        public List<GetLicenseModel> getLicenseModel { get; set; }

        public string UserName { get; set; }

        public IEnumerable<LicenseProductAndTypeCountModel> LicenseProductAndTypeCountEntity { get; set; }
    }
}
