/*
 * One product id and name with a list of license types, which is null unless set.
 */
using System;
using System.Collections.Generic;

namespace MelriTro.SharedInfra.Models
{
    public class LicenseProductAndType
    {
        public Guid ProductId { get; set; }
        public string ProductName { get; set; }
        
        public List<LicenseTypes> LicenseTypes { get; set; }
    }
}
