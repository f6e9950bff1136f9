/*
 * Models linking users to teamspaces, and listing a teamspace's admins, system post designers and
 * query users.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// Users class holds the teamspace list ,which is used for User related roles
    /// </summary>
    public class UsersTeamspace
    {
        public Guid UserId { get; set; }
        /// <summary>
        /// Nullable, so an entry may name no single teamspace while TeamspaceIdList holds several.
        /// </summary>
        public Guid? TeamspaceId { get; set; }
        public List<UserTeamspacesModel> TeamspaceIdList { get; set; }
    }

    public class UserTeamspacesModel
    {
        public Guid TeamspaceId { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
    }
    
    /// <summary>
    /// Mirrors the three user lists of BaseTeamspace_Model, but uses AdminModel entries instead of
    /// ShortUserModel.
    /// </summary>
    public class TeamspaceAdminModel
    {
        public Guid TeamspaceId { get; set; }
        public List<AdminModel> AppAdmins { get; set; }
        public List<AdminModel> AppSystemPostDesigner { get; set; }
        public List<AdminModel> AppQueryDDA { get; set; }
    }
}
