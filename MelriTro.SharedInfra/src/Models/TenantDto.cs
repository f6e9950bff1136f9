/*
 * Holds a tenant record: ids, names, CRM identifiers, optional creator and modifier ids with their
 * dates, and a site collection GUID.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class TenantDto
    {
        public Guid TenantId { get; set; }

        public string Name { get; set; }

        public string CRMTenantName { get; set; }

        public string CRMTenantId { get; set; }

        public Guid? CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        public Guid? ModifiedBy { get; set; }

        public DateTime ModifiedDate { get; set; }

        public Guid SiteCollectionGUID { get; set; }
    }
}
