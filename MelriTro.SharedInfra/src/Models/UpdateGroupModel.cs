/*
 * Group models for create and update input, role listings and OData reads. The full OData row adds
 * state, scope, user count and teamspace, while the list row keeps only the ids and the name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class UpdateGroupModel
    {
        [Required, StringLength(250)]
        public string Name { get; set; }
        [StringLength(2000)]
        public string Description { get; set; }

    }


    public class CreateGroupModel
    {
        /// <summary>
        /// Name has no length cap here, whereas UpdateGroupModel caps it at 250 characters.
        /// </summary>
        [Required]
        public string Name { get; set; }
        [StringLength(2000)]
        public string Description { get; set; }        
    }

    /// <summary>
    /// Splits roles into those already on the group and those listed as available.
    /// </summary>
    public class GetGroupRoleModel
    {
        public ICollection<RoleModel> GroupRoles { get; set; }
        public ICollection<RoleModel> AvailableRoles { get; set; }
    }
    public class ODataGroupModel
    {
        [Key]
        public Guid GroupId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public short State { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Guid TenantId { get; set; }
        public int Scope { get; set; }
        public Guid SSID { get; set; }
        public int UserCount { get; set; }
        public Guid TeamspaceId { get; set; }
    }

    public class ODataGroupListModel
    {
        [Key]
        public Guid GroupId { get; set; }
        public string Name { get; set; }
        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
    }
}
