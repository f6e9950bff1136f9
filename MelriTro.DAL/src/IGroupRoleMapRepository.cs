using System.Collections.Generic;

using MelriTro.DAL.Entities;


namespace MelriTro.DAL
{
    /// <summary>
    /// Repository for mappings between groups and roles.
    /// </summary>
    public interface IGroupRoleMapRepository : IRepository<GroupRoleMap>
    {
        /// <summary>
        /// Desription: Method to delete Group Role Mapping.
        /// </summary>
        /// <param name="groupRole">Parameters: Model of GroupRoleMap</param>
        /// <returns>bool</returns>
        bool DeleteGroupRoleMappingBySSID(List<GroupRoleMap> groupRole);
    }
}
