/*
 * Describes a user's permissions and roles as plain flags. UserPermissionModel extends the
 * tenant-wide permission flags with one SolutionPermissionModel per solution kind, and each of
 * those holds the same six actions. The role classes group tenant roles with a per-teamspace list,
 * and separate classes hold library and solution roles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class UserPermissionModel : UserPermissionModelForTenant
    {
        /// <summary>
        /// Each group can be null, which differs from a group whose flags are all false.
        /// </summary>
        public SolutionPermissionModel Transaction { get; set; }
        public SolutionPermissionModel Query { get; set; }
        public SolutionPermissionModel Excel { get; set; }
        public SolutionPermissionModel ReferenceData { get; set; }
        public SolutionPermissionModel Form { get; set; }
    }

    public class UserPermissionModelForTenant
    {
        /// <summary>
        /// Every flag defaults to false, so an unset permission reads as not granted.
        /// </summary>
        public bool ManageUserAndGroups { get; set; }
        public bool ViewUserAndGroups { get; set; }
        public bool ManageTenant { get; set; }
        public bool AccessTenant { get; set; }
        public bool AccessTeamspace { get; set; }
        public bool ManageTeamspaceConfiguration { get; set; }
        public bool ViewTeamspaceConfiguration { get; set; }
        public bool ViewUsageReports { get; set; }
        public bool ViewLicenseReport { get; set; }
        public bool ManageLicense { get; set; }
        /// <summary>
        /// SystemPostDesigner also appears per teamspace in UserRoleModelForTeamspace.
        /// </summary>
        public bool SystemPostDesigner { get; set; }
        public bool QueryDDA { get; set; }
        public bool OnPremiseMode { get; set; }
    }

    public class UserRoleModelForTenant
    {
        public bool TenantAdmin { get; set; }
        public bool EnterpriseLicenseAdmin { get; set; }
        public bool VisitorAuditor { get; set; }
        public bool ReportAdmin { get; set; }
        /// <summary>
        /// Nothing here stops two entries for the same TeamspaceId.
        /// </summary>
        public List<UserRoleModelForTeamspace> TeamspacesList { get; set; }
    }

    public class UserRoleModelForTeamspace
    {
        public Guid TeamspaceId { get; set; }
        public string TeamspaceName { get; set; }
        public bool CentralAppAdmin { get; set; }
        public bool DataDictionaryAdmin { get; set; }
        public bool SystemPostDesigner { get; set; }
    }

    public class LibraryRoleModel
    {
        public Guid LibraryId { get; set; }
        public string LibraryName { get; set; }
        /// <summary>
        /// Library roles are independent flags, so one user can be creator, reviewer and owner at
        /// once.
        /// </summary>
        public bool SolutionCreator { get; set; }
        public bool SolutionReviewer { get; set; }
        public bool Owner { get; set; }
    }

    public class SolutionRoleModel
    {
        /// <summary>
        /// Identifies the solution by name rather than by id.
        /// </summary>
        public string SolutionName { get; set; }
        public bool Creator { get; set; }
        public bool Reviewer { get; set; }
    }

    public class SolutionPermissionModel
    {
        public bool Create { get; set; }
        public bool Review { get; set; }
        public bool View { get; set; }
        public bool Abort { get; set; }
        public bool Manage { get; set; }
        public bool AccessContent { get; set; }
    }
}
