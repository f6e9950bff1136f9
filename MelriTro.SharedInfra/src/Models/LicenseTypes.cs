/*
 * One license type: its id and its name text.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class LicenseTypes
    {
        public Guid LicenseTypeId { get; set; }
        public string LicenseType { get; set; }
    }
}
