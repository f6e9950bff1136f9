/*
 * Links one teamspace to a set of group ids sent as an array.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class TeamspaceGroupsModel
    {
        public Guid TeamspaceId { get; set; }
        public Guid[] GroupIds { get; set; }
    }
}
