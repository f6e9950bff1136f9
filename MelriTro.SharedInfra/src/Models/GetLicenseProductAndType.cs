using System;

namespace MelriTro.SharedInfra.Models
{
    public class GetLicenseProductAndType
    {
        public Guid ProductId { get; set; }
        public Guid LicenseTypeId { get; set; }
    }
}
