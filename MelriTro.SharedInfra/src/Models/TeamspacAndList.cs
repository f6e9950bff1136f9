/*
 * Pairs a teamspace's id and name with nested lists, its groups in one shape and its admin-type
 * user lists in the other. Each list has a public setter so it can be assigned whole.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// A teamspace with the groups attached to it, each group given as an id and a name.
    /// </summary>
    public class TeamspaceAndGroupList
    {
        public Guid TeamspaceId { get; set; }
        public string TeamspaceName { get; set; }
        [SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "<Pending>")]
        public List<TeamspaceGroupDetails> TeamspaceGroupDetails { get; set; }
    }
    public class TeamspaceGroupDetails {
        public Guid GroupId { get; set; }
        public string GroupName { get; set; }
    }
    /// <summary>
    /// Three separate AdminModel lists, plus the teamspace's name, id and description.
    /// </summary>
    public class TeamspaceAndAdminUserDetails {
        [SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "<Pending>")]
        public List<AdminModel> AppAdmins { get; set; }
        [SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "<Pending>")]
        public List<AdminModel> AppSystemPostDesigner { get; set; }
        [SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "<Pending>")]
        public List<AdminModel> AppQueryDDA { get; set; }
        public string Name { get; set; }
        public Guid TeamspaceId { get; set; }
        public string Description { get; set; }
    }
}
