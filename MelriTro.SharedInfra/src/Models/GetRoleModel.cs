using System;
using System.Collections.Generic;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// Define Roles
    /// </summary>

    public class RolesList
    {
        /// <summary>
        /// The list name is used as it stands; it holds plain RoleModel items.
        /// </summary>
        public List<RoleModel> IRole { get; set; }
    }

    #region Legacy Roles Models
    public class RoleModel
    {
        public Guid RoleId { get; set; }
        public string RoleName { get; set; }
        public string RoleCodeName { get; set; }
        public string RoleDescription { get; set; }
    }

    /// <summary>
    /// Ties a role to an application and to the acting user.
    /// </summary>
    public class AppRoleModel : RoleModel
    {
        /// <summary>
        /// Application Name to which roles need to be assigned
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// Main User that is affiliated to account and taking the actions
        /// </summary>
        public Guid UserId { get; set; }
    }
    #endregion
}
