using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// A group as returned after it is created, updated or looked up, with the display names of
    /// the users who created and last changed it.
    /// </summary>
    public class GetGroupModel
    {
        [Key]
        public Guid GroupId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid TenantId { get; set; }
        public short State { get; set; }
        public Guid SSID { get; set; }
        public int Scope { get; set; }
        public bool IsSystemGroup { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedByDisplayName { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModifiedByDisplayName { get; set; }
    }

    /// <summary>
    /// A teamspace (app) as listed and returned by the teamspace service.
    /// </summary>
    public class TeamSpaceModel
    {
        [Key]
        public Guid TeamspaceId { get; set; }
        public Guid TenantId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid SSID { get; set; }
        public int Type { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
