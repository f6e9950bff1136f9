/*
 * Two teamspace shapes: one with only the id, and one that adds tenant and user ids to the fields
 * of BaseTeamspace_Model.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace MelriTro.SharedInfra.Models
{
    public class TeamSpaceProjection
        {
        public Guid TeamspaceId { get; set; }
    }
    public class TeamSpace_Model : BaseTeamspace_Model
    {
        [SuppressMessage("Major Code Smell", "S101:Types should be named in PascalCase form", Justification = "<Pending>")]
        public Guid TeamSpaceId { get; set; }
        public Guid TenantId { get; set; }
        public Guid UserId { get; set; }
    }
}
