namespace Talberen.Core.FinxServiceProxy.Data.CommonData
{
    /// <summary>
    /// This class is used to get the user permissions.
    /// </summary>
    /// <remarks>it contains all information about user permissions in tenant level</remarks>
    public class PermissionsSet
    {
        /// <summary>
        /// Permission to manage user and groups.
        /// </summary>
        /// <remarks>true : user has manage user permission, false : user does not have manage user permission</remarks>
        public bool ManageUserAndGroups { get; set; }

        /// <summary>
        /// Permission to View user and groups.
        /// </summary>
        /// <remarks>true : user has view user permission, false : user does not have view user permission</remarks>
        public bool ViewUserAndGroups { get; set; }

        /// <summary>
        /// Permission to manage tenant.
        /// </summary>
        /// <remarks>true : user has manage tenant permission, false : user does not have manage tenant permission</remarks>
        public bool ManageTenant { get; set; }

        /// <summary>
        /// Permission to access tenant.
        /// </summary>
        /// <remarks>true : user has access tenant permission, false : user does not have access tenant permission</remarks>
        public bool AccessTenant { get; set; }

        /// <summary>
        /// Permission to access teamspace.
        /// </summary>
        /// <remarks>true : user has access teamspace permission, false : user does not have access teamspace permission</remarks>
        public bool AccessTeamspace { get; set; }

        /// <summary>
        /// Permission to manage teamspace.
        /// </summary>
        /// <remarks>true : user has manage teamspace configuration, false : user does not have manage teamspace configuration</remarks>
        public bool ManageTeamspaceConfiguration { get; set; }

        /// <summary>
        /// Permission to view teamspace.
        /// </summary>
        /// <remarks>true : user has access teamspace permission, false : user does not have access teamspace permission</remarks>
        public bool ViewTeamspaceConfiguration { get; set; }

        /// <summary>
        /// Permission to view use report.
        /// </summary>
        /// <remarks>true : user has view usage reports permission, false : user does not have view usage reports permission</remarks>
        public bool ViewUsageReports { get; set; }

        /// <summary>
        /// Permission to view license report.
        /// </summary>
        /// <remarks>true : user has view license reports permission, false : user does not have view license reports permission</remarks>
        public bool ViewLicenseReport { get; set; }

        /// <summary>
        /// Permission to manage license.
        /// </summary>
        /// <remarks>true : user has manage license permission, false : user does not have manage license permission</remarks>
        public bool ManageLicense { get; set; }

        /// <summary>
        /// Permission to system post designer.
        /// </summary>
        /// <remarks>true : user has system post designer permission, false : user does not have system post designer permission</remarks>
        public bool SystemPostDesigner { get; set; }

        /// <summary>
        /// Permission to query DDA.
        /// </summary>
        /// <remarks>true : user has query DDA permission, false : user does not have query DDA permission</remarks>
        public bool QueryDDA { get; set; }

        /// <summary>
        /// Permission to Transaction scripts.
        /// </summary>
        /// <remarks>it contains all transaction related permissions.</remarks>
        public ItemPermissions Transaction { get; set; }

        /// <summary>
        /// Permission to Query scripts.
        /// </summary>
        /// <remarks>it contains all query related permissions.</remarks>
        public ItemPermissions Query { get; set; }

        /// <summary>
        /// Permission to Xcelerators scripts.
        /// </summary>
        /// <remarks>it contains all Xcelerators related permissions.</remarks>
        public ItemPermissions Excel { get; set; }

        /// <summary>
        /// Permission to RefData scripts.
        /// </summary>
        /// <remarks>it contains all RefData related permissions.</remarks>
        public ItemPermissions ReferenceData { get; set; }

        /// <summary>
        /// Permission to Form scripts.
        /// </summary>
        /// <remarks>it contains all Form related permissions.</remarks>
        public ItemPermissions Form { get; set; }
    }


    /// <summary>
    /// This class is used to provide permission information for user.
    /// </summary>
    /// <remarks>it contains all information about user permission for tenant item</remarks>
    public class ItemPermissions
    {
        /// <summary>
        /// Permission to create transaction/query.
        /// </summary>
        /// <remarks>true : user has create transaction/query permission, false : user does not have create transaction/query permission</remarks>
        public bool Create { get; set; }

        /// <summary>
        /// Permission to review transaction/query.
        /// </summary>
        /// <remarks>true : user has review transaction/query permission, false : user does not have review transaction/query permission</remarks>
        public bool Review { get; set; }

        /// <summary>
        /// Permission to view transaction/query.
        /// </summary>
        /// <remarks>true : user has view transaction/query permission, false : user does not have view transaction/query permission</remarks>
        public bool View { get; set; }

        /// <summary>
        /// Permission to abort transaction/query.
        /// </summary>
        /// <remarks>true : user has abort transaction/query permission, false : user does not have abort transaction/query permission</remarks>
        public bool Abort { get; set; }

        /// <summary>
        /// Permission to manage transaction/query.
        /// </summary>
        /// <remarks>true : user has manage transaction/query permission, false : user does not have manage transaction/query permission</remarks>
        public bool Manage { get; set; }

        /// <summary>
        /// Permission to access content.
        /// </summary>
        /// <remarks>true : user has access transaction/query permission, false : user does not have access transaction/query permission</remarks>
        public bool AccessContent { get; set; }
    }

}
