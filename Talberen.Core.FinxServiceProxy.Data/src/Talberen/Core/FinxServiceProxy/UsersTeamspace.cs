/*
 * Links a user to one team space id and a list of team space details, which stays null until set.
 */
using System.Collections.Generic;

namespace Talberen.Core.FinxServiceProxy
{
    public class UsersTeamspace
    {
        public string UserId { get; set; }
        public string TeamspaceId { get; set; }
        public List<TeamSpaceDetails> TeamspaceIdList { get; set; }
    }
}
