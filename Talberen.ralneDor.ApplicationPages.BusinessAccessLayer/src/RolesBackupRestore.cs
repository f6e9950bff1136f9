/*
 * Backs up and restores which users and SharePoint groups hold each of eleven role definitions on
 * a site, along with the members of those groups. Backup builds one DataTable per role through
 * GetDataTable and marks each principal as a group or a user. AddGroupUsersToDataset then collects
 * each marked group's members once. Both DataSets are written as XML to a subfolder, named by
 * Operation, of the configured backup location. Restore reads both files back and hands each row
 * to RestoreGroup or RestoreUsers, which add role assignments and group members under elevated
 * privileges, while every step reports to the configuration's shared StringBuilderLog.
 */
using System;
using System.Data;
using System.Linq;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Microsoft.SharePoint;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Logging;
using System.IO;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// Callers construct it with a configuration object and call Backup or Restore. Each of those
    /// wraps its work in a try, so a failure appears as localized lines in the shared log instead
    /// of being thrown to the caller.
    /// </summary>
    public class RolesBackupRestore : IBackupRestore
    {
        #region private variables
        /// <summary>
        /// Column that GetDataTable adds to each role table. It is true when the row's principal
        /// name resolves to a site group, and Restore reads it back to choose between RestoreGroup
        /// and RestoreUsers.
        /// </summary>
        private const string IsSPGroup = "IsSPGroup";
        /// <summary>
        /// Column holding the principal name in the tables returned by
        /// RoleDefinition.GetUserslistForRoleDefinition; backup and restore both read names from
        /// it.
        /// </summary>
        private const string SHUTTLEUSERNAME = "SHUTTLEUSERNAME";
        /// <summary>
        /// The only column of each group-member table, holding one login name per row.
        /// </summary>
        private const string UserName = "UserName";
        /// <summary>
        /// Name given to the roles DataSet, and therefore the root element name written to
        /// UsersInRoles.xml.
        /// </summary>
        private const string UsersInRoles = "UsersInRoles";
        /// <summary>
        /// Name given to the group-members DataSet, and therefore the root element name of
        /// UsersInGroups.xml.
        /// </summary>
        private const string UsersInGroups = "UsersInGroups";
        /// <summary>
        /// Supplies the LocaleID, SiteURL and BackupLocation settings. It also holds the
        /// StringBuilderLog that Backup, Restore and the restore helpers append user-facing
        /// messages to.
        /// </summary>
        protected IBackupRestoreConfiguration objBackupRestoreConfiguration;
        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="RolesBackupRestore"/> class.
        /// </summary>
        /// <param name="pobjIBackupRestoreConfiguration">The object of IBackupRestoreConfiguration</param>
        public RolesBackupRestore(IBackupRestoreConfiguration pobjIBackupRestoreConfiguration)
        {
            objBackupRestoreConfiguration = pobjIBackupRestoreConfiguration;
        }
        #endregion

        #region IBackupRestore Members

        /// <summary>
        /// Gets the operation.
        /// </summary>
        /// <value>The operation.</value>
        public string Operation
        {
            // Also used as the subfolder name under the backup location, so Backup and Restore
            // both resolve to BackupLocation\Roles. Changing it would leave existing backups where
            // Restore no longer looks.
            get { return "Roles"; }
        }

        /// <summary>
        /// Backup 
        /// </summary>
        public void Backup()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Backup of " + Operation);
            // Starts at 0 so the catch block can still look up localized messages if reading
            // LocaleID is what throws.
            uint lcid = 0;
            try
            {
                lcid = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);

                // Formatted with a newline, the operation name and another newline, marking where
                // this operation's section starts in the shared log.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, lcid), Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupStarted, lcid), Operation));
                string siteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string backupFolderURL = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                Logger.Debug("Site url " + siteURL + "Backup dir " + backupFolderURL);
                DataSet dsUsersInRoles = new DataSet(UsersInRoles);
                DataSet dsUsersInGroups = new DataSet(UsersInGroups);
                // One table for each of the eleven role definition resources. Each expression
                // names a resource property; that name becomes the table name, which Restore later
                // turns back into a role definition name.
                dsUsersInRoles.Tables.Add(GetDataTable(siteURL, () => Talberen_Common.RoleDefinationName_Developers));
                dsUsersInRoles.Tables.Add(GetDataTable(siteURL, () => Talberen_Common.RoleDefinationName_Reviewers));
                dsUsersInRoles.Tables.Add(GetDataTable(siteURL, () => Talberen_Common.RoleDefinationName_Runners));
                dsUsersInRoles.Tables.Add(GetDataTable(siteURL, () => Talberen_Common.RoleDefinationName_DataReviewers));
                dsUsersInRoles.Tables.Add(GetDataTable(siteURL, () => Talberen_Common.RoleDefinationName_QueryDevelopers));
                dsUsersInRoles.Tables.Add(GetDataTable(siteURL, () => Talberen_Common.RoleDefinationName_QueryReviewers));
                dsUsersInRoles.Tables.Add(GetDataTable(siteURL, () => Talberen_Common.RoleDefinationName_SystemWebServiceDeveloper));
                dsUsersInRoles.Tables.Add(GetDataTable(siteURL, () => Talberen_Common.RoleDefinationName_RALNEDORLicenseAdministrators));
                dsUsersInRoles.Tables.Add(GetDataTable(siteURL, () => Talberen_Common.RoleDefinationName_RALNEDORReportsViewers));
                dsUsersInRoles.Tables.Add(GetDataTable(siteURL, () => Talberen_Common.RoleDefinationName_RALNEDORSiteAdministrators));
                dsUsersInRoles.Tables.Add(GetDataTable(siteURL, () => Talberen_Common.RoleDefinationName_AccessDevelopers));
                // Must run after all eleven role tables exist, because it scans their IsSPGroup
                // flags. An exception here goes straight to the catch before either WriteXml call,
                // so no file is written.
                AddGroupUsersToDataset(siteURL, dsUsersInGroups, dsUsersInRoles);
                if (dsUsersInRoles != null && dsUsersInRoles.Tables != null)
                {
                    // Same folder and file names that Restore builds, so the two methods must stay
                    // in step.
                    string directoryPath = Path.Combine(backupFolderURL, Operation);
                    Logger.Debug("Directory Path " + directoryPath);
                    if (!Directory.Exists(directoryPath))
                    {
                        Logger.Debug("Directory Path " + directoryPath + "does not exist.");
                        // CreateDirectory also creates any missing parent folders of the backup
                        // location.
                        Directory.CreateDirectory(directoryPath);
                        Logger.Debug("Directory Path " + directoryPath + "created successfully.");
                    }
                    // WriteXml with only a path writes data without a schema, so Restore infers
                    // the columns and reads IsSPGroup back as text. A table with no rows writes no
                    // elements and is therefore absent after ReadXml.
                    dsUsersInRoles.WriteXml(Path.Combine(directoryPath, "UsersInRoles.xml"));
                    dsUsersInGroups.WriteXml(Path.Combine(directoryPath, "UsersInGroups.xml"));
                    // Logged only after both files have been written without an exception.
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompleted, lcid), Operation));
                }
                else
                {
                    Logger.Debug("No data found for backup for operation: " + Operation);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupNoDataFound, lcid), Operation));
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing configuration key or a site that cannot be
                // opened, ends the backup here. If it happens after UsersInRoles.xml is written
                // but before UsersInGroups.xml, Restore will refuse to run, because it needs both
                // files.
                Logger.Error("Error occured: ", ex);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, lcid) + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_BackupCompletedWithErrors, lcid), Operation));
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Restore 
        /// </summary>
        public void Restore()
        {
            Logger.Debug("Entering...");
            Logger.Debug("Started Restore of " + Operation);
            uint lcid = 0;
            try
            {
                lcid = (uint)Convert.ToInt32(objBackupRestoreConfiguration.ConfigurationCollection["LocaleID"]);

                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_Stars, lcid), Environment.NewLine, Operation, Environment.NewLine));
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreStarted, lcid), Operation));
                string siteURL = objBackupRestoreConfiguration.ConfigurationCollection["SiteURL"].ToString();
                string backupFolderURL = objBackupRestoreConfiguration.ConfigurationCollection["BackupLocation"].ToString();
                DataSet dsUsersInRoles = new DataSet(UsersInRoles);
                DataSet dsUsersInGroups = new DataSet(UsersInGroups);
                string directoryPath = Path.Combine(backupFolderURL, Operation);
                var userInRolesFilePath = Path.Combine(directoryPath, "UsersInRoles.xml");
                var userInGroupsFilePath = Path.Combine(directoryPath, "UsersInGroups.xml");
                Logger.Debug("site url " + siteURL + "restore location " + backupFolderURL + "Directory path " + directoryPath + "User in roles " + userInRolesFilePath + "User in groups " + userInGroupsFilePath);
                // Both files are required; if either is missing, nothing is restored and only the
                // file-not-found line is logged.
                if (File.Exists(userInRolesFilePath) && File.Exists(userInGroupsFilePath))
                {
                    Logger.Debug("file exists.");
                    // Without a stored schema, ReadXml infers one table per element name. These
                    // are the per-group member tables here and the per-role tables below.
                    dsUsersInGroups.ReadXml(userInGroupsFilePath);
                    dsUsersInRoles.ReadXml(userInRolesFilePath);
                    // Each table stands for one role, and its name is the resource property name
                    // set by GetDataTable.
                    foreach (DataTable dt in dsUsersInRoles.Tables)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            // Values come back as strings from the schemaless XML;
                            // Convert.ToBoolean parses the "True" or "False" text that WriteXml
                            // produced.
                            var isGroup = Convert.ToBoolean(dr[IsSPGroup]);
                            var userGroupName = dr[SHUTTLEUSERNAME].ToString();
                            Logger.Debug("Is group " + isGroup + "Usergroup name " + userGroupName);
                            if (isGroup)
                            {
                                Logger.Debug("Restore group.");
                                // RestoreGroup catches its own errors, including those raised
                                // while opening the site, so one failing group does not stop this
                                // loop.
                                RestoreGroup(siteURL, userGroupName, SPCommonFunctions.GetRoleDefinationNameFromRoleResourceId(siteURL, dt.TableName), dsUsersInGroups, lcid);
                            }
                            else
                            {
                                Logger.Debug("Restore user.");
                                // RestoreUsers catches only errors raised after its web is opened.
                                // An exception while opening the site or web, or while resolving
                                // the role name, jumps to the catch below and skips all remaining
                                // rows.
                                RestoreUsers(siteURL, userGroupName, SPCommonFunctions.GetRoleDefinationNameFromRoleResourceId(siteURL, dt.TableName), lcid);
                            }
                        }
                    }
                    // Reported as completed even when individual assignments failed; the helpers
                    // log those failures as separate lines.
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompleted, lcid), Operation));
                }
                else
                {
                    Logger.Debug("No xml file found for restore for operation: " + Operation + " at " + userInRolesFilePath);
                    objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreFileNotFound, lcid), userInGroupsFilePath, Operation));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // Reached when a file cannot be read or an error escapes the helpers; the rows
                // after the failing one are not restored.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.IDM_ErrorOccured, lcid) + ex.Message);
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_RestoreCompletedWithErrors, lcid), Operation));
            }
            Logger.Debug("Exiting...");
        }

        #endregion

        #region helper functions for backup/restore
        /// <summary>
        /// Get roles data 
        /// </summary>
        /// <param name="pstrSiteUrl">SPSite Object </param>
        /// <param name="pexpressionRoleDefination">pexpressionRoleDefination</param>
        /// <returns>DataTable</returns>
        internal DataTable GetDataTable<T>(string pstrSiteUrl, System.Linq.Expressions.Expression<Func<T>> pexpressionRoleDefination)
        {
            Logger.Debug("Entering...");
            // Fetches the principals that hold the role definition named by the resource
            // expression. The returned table is expected to carry the SHUTTLEUSERNAME column read
            // below.
            DataTable dt = RoleDefinition.GetUserslistForRoleDefinition(pstrSiteUrl, SPCommonFunctions.GetRoleDefinationNameFromSiteURl<T>(pstrSiteUrl,pexpressionRoleDefination));
            // Restore maps this name back to a role definition, so the resource property name must
            // stay the same between a backup and its restore.
            dt.TableName = SPResources.GetPropertyName<T>(pexpressionRoleDefination);
            Logger.Debug("Table name " + dt.TableName);
            // Added after the fetch, so each row's value starts empty and is set in the loop
            // below.
            dt.Columns.Add(IsSPGroup, typeof(bool));
            // One site and web are opened for all rows of this table and disposed by the using
            // blocks. CheckGroupName decides for each name whether it is a group on that web.
            using (SPSite site = new SPSite(pstrSiteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr[IsSPGroup] = SPCommonFunctions.CheckGroupName(dr[SHUTTLEUSERNAME].ToString(), web);
                    }
                }

            }
            Logger.Debug("Exiting...");
            return dt;
        }

        /// <summary>
        /// Add group users to dataset
        /// </summary>
        /// <param name="pstrSiteUrl">SPSite Object </param>
        /// <param name="pdsetGroups">DataSet Object</param>
        /// <param name="pdsetUserinRoles">DataSet Object</param>
        internal void AddGroupUsersToDataset(string pstrSiteUrl, DataSet pdsetGroups, DataSet pdsetUserinRoles)
        {
            Logger.Debug("Entering...");
            // Scans every role table, so a group that holds several roles is met once for each of
            // those roles.
            foreach (DataTable dtUserInRoles in pdsetUserinRoles.Tables)
            {
                foreach (DataRow dr in dtUserInRoles.Rows)
                {
                    if (Convert.ToBoolean(dr[IsSPGroup]))
                    {
                        Logger.Debug("Is SPGroup is true.");
                        // Only the first time a group name is met does it build a member table.
                        // For example, a group holding both Developers and Reviewers yields one
                        // table in UsersInGroups.
                        if (!pdsetGroups.Tables.Contains(dr[SHUTTLEUSERNAME].ToString()))
                        {
                            var groupName = dr[SHUTTLEUSERNAME].ToString();
                            Logger.Debug("Group Name " + groupName);
                            DataTable dtGroupMembers = new DataTable(groupName);
                            dtGroupMembers.Columns.Add(UserName, typeof(string));
                            
                            // A separate site and web are opened and disposed for each distinct
                            // group.
                            using (var site = new SPSite(pstrSiteUrl))
                            {
                                using (var web = site.OpenWeb())
                                {
                                    var group = web.SiteGroups[groupName];
                                    // When only members may view the membership, no members are
                                    // read and the table stays empty. An empty table writes no
                                    // XML, so Restore finds no member table for that group and
                                    // restores only its role assignments.
                                    if (!group.OnlyAllowMembersViewMembership)
                                    {
                                        Logger.Debug("Only Allow Membership is false.");
                                        foreach (SPUser userInGroup in group.Users)
                                        {
                                            var userRow = dtGroupMembers.NewRow();
                                            userRow[UserName] = userInGroup.LoginName;
                                            dtGroupMembers.Rows.Add(userRow);
                                        }
                                    }
                                }
                            }

                            // The table is named after the group, and RestoreGroup looks members
                            // up by that name.
                            pdsetGroups.Tables.Add(dtGroupMembers);
                            Logger.Debug("Data Table added successfully.");
                        }
                    }
                }
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Restore Group
        /// </summary>
        /// <param name="pstrSiteUrl">SPSite Object </param>
        /// <param name="pstrGroupName">group name</param>
        /// <param name="pstrRoleDefinition">pstrRoleDefinition</param>
        /// <param name="pdsetUsersInGroups">pdsetUsersInGroups</param>
        /// <param name="puintLcid">puintLcid</param>
        internal void RestoreGroup(string pstrSiteUrl, string pstrGroupName, string pstrRoleDefinition, DataSet pdsetUsersInGroups, uint puintLcid)
        {
            // This outer try keeps errors from opening the site or running elevated away from
            // Restore. They are logged with the same message used for assignment failures.
            try
            {
                Logger.Debug("Entering...");
                Logger.Debug("Parameters: Site url " + pstrSiteUrl + "Group Name " + pstrGroupName + "Role Definition " + pstrRoleDefinition + "Lcid " + puintLcid);
                // The site is opened inside the delegate so that its objects carry the elevated
                // identity used for the writes below.
                SPSecurity.RunWithElevatedPrivileges(delegate 
                {

                    using (SPSite site = new SPSite(pstrSiteUrl))
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            // Stays on through role assignment and member additions, and is set
                            // back to false after the member loop.
                            web.AllowUnsafeUpdates = true;
                            try
                            {
                                SPGroup group;
                                SPRoleAssignment roleAssignment;
                                SPRoleDefinition roleDefinition;
                                // OpenWeb returns the web at the URL, which may be a subsite. A
                                // root web, or a web with its own role definitions, receives the
                                // assignment itself; otherwise the definition lookup and the
                                // assignment go to the collection's root web.
                                if (web.IsRootWeb || web.HasUniqueRoleDefinitions)
                                {
                                    Logger.Debug("Is root web true or Has unique role difinition true.");
                                    // SiteGroups covers the whole site collection, so the group is
                                    // found whichever web the URL opened.
                                    group = web.SiteGroups[pstrGroupName];
                                    roleAssignment = new SPRoleAssignment(group);
                                    roleDefinition = web.RoleDefinitions[pstrRoleDefinition];
                                    roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
                                    web.RoleAssignments.Add(roleAssignment);
                                    web.Update();
                                    Logger.Debug("Role Assignment Added successfully.");
                                }
                                else
                                {
                                    Logger.Debug("Entering else condition.");
                                    // The root web is a separate object from web, so it needs its
                                    // own unsafe-updates flag before it is changed.
                                    site.RootWeb.AllowUnsafeUpdates = true;
                                    group = site.RootWeb.SiteGroups[pstrGroupName];
                                    roleAssignment = new SPRoleAssignment(group);
                                    roleDefinition = site.RootWeb.RoleDefinitions[pstrRoleDefinition];
                                    roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
                                    site.RootWeb.RoleAssignments.Add(roleAssignment);
                                    site.RootWeb.Update();
                                    Logger.Debug("Role Assignment Added successfully.");
                                    site.RootWeb.AllowUnsafeUpdates = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure in the assignment, not only a missing group, lands
                                // here. It is written to the restore log, and member restore
                                // continues.
                                Logger.Error("Error occured: ", ex);
                                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringRole, puintLcid), pstrGroupName, pstrRoleDefinition, ex.Message));
                                web.AllowUnsafeUpdates = true;
                                web.Update();
                            }

                            // Member restore runs whether or not the role assignment succeeded,
                            // but only when the backup recorded members for this group.
                            if (pdsetUsersInGroups.Tables.Contains(pstrGroupName))
                            {
                                foreach (DataRow dr in pdsetUsersInGroups.Tables[pstrGroupName].Rows)
                                {
                                    try
                                    {
                                        // Looked up again for each member from the collection-wide
                                        // SiteGroups, so it is the same group that received the
                                        // role on either branch above.
                                        var group = web.SiteGroups[pstrGroupName];                                        
                                        // Resolves the login against the site; a null result skips
                                        // that member without any log entry.
                                        var user = SPCommonFunctions.EnsureUser(dr[UserName].ToString(), pstrSiteUrl);
                                        if (user != null)
                                        {
                                            group.AddUser(user);
                                            Logger.Debug("Sp user " + user.LoginName + "added successfully.");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        //user may not exist
                                        Logger.Error("Error occured: ", ex);
                                    }
                                }
                            }
                            // Reached only when the delegate runs to the end; each member failure
                            // was already caught inside the loop.
                            web.AllowUnsafeUpdates = false;
                        }
                    }
                });
                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // Lines written here and in the inner catch share one format, so the log does not
                // show which stage failed.
                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringRole, puintLcid), pstrGroupName, pstrRoleDefinition, ex.Message));
            }
        }

        /// <summary>
        /// Restore Users
        /// </summary>
        /// <param name="pstrSiteUrl">SPSite Object </param>
        /// <param name="pstrUserName">PrincipalName for SPUser</param>
        /// <param name="pstrRoleDefinition">pstrRoleDefinition</param>
        /// <param name="puintLcid">puintLcid</param>
        internal void RestoreUsers(string pstrSiteUrl, string pstrUserName, string pstrRoleDefinition, uint puintLcid)
        {
            Logger.Debug("Entering...");
            // Has no outer try, unlike RestoreGroup. An exception from opening the site or web
            // propagates into Restore, whose catch then ends the whole restore loop.
            SPSecurity.RunWithElevatedPrivileges(delegate 
                {
                    using (SPSite site = new SPSite(pstrSiteUrl))
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            // Set before the try and reset after it, so the reset below also runs
                            // after a caught failure.
                            web.AllowUnsafeUpdates = true;
                            try
                            {
                                // A null user means the login could not be resolved, and the row
                                // is skipped with nothing written to the restore log.
                                SPUser user = SPCommonFunctions.EnsureUser(pstrUserName, pstrSiteUrl);
                                if (user != null)
                                {
                                    Logger.Debug("SP user " + user.LoginName + "exists on site.");
                                    SPRoleAssignment assignment;
                                    SPRoleDefinition definition;
                                    // Chooses the target the same way RestoreGroup does: the web
                                    // itself when it is a root web or has unique role definitions,
                                    // otherwise the root web.
                                    if (web.IsRootWeb || web.HasUniqueRoleDefinitions)
                                    {
                                        Logger.Debug("Is root web true or Has unique role difinition true.");
                                        assignment = new SPRoleAssignment(user);
                                        definition = web.RoleDefinitions[pstrRoleDefinition];
                                        assignment.RoleDefinitionBindings.Add(definition);
                                        web.RoleAssignments.Add(assignment);
                                        web.Update();
                                        Logger.Debug("Role Assignment Added successfully.");
                                    }
                                    else
                                    {
                                        Logger.Debug("Entering else condition.");
                                        site.RootWeb.AllowUnsafeUpdates = true;
                                        assignment = new SPRoleAssignment(user);
                                        definition = site.RootWeb.RoleDefinitions[pstrRoleDefinition];
                                        assignment.RoleDefinitionBindings.Add(definition);
                                        site.RootWeb.RoleAssignments.Add(assignment);
                                        site.RootWeb.Update();
                                        site.RootWeb.AllowUnsafeUpdates = false;
                                        Logger.Debug("Role Assignment Added successfully.");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Error occured: ", ex);
                                // Writes a line naming the user and the role to the restore log,
                                // after which Restore moves on to the next row.
                                objBackupRestoreConfiguration.StringBuilderLog.AppendLine(string.Format(SPResources.GetLocalizedString<string>(Talberen_Settings.ResourceManager.BaseName, () => Talberen_Settings.BackupRestoreLog_IDM_ErrorWhileRestoringRole, puintLcid), pstrUserName, pstrRoleDefinition, ex.Message));
                            }
                            web.AllowUnsafeUpdates = false;
                        }
                    }
                });
            Logger.Debug("Exiting...");
        }
        #endregion
    }
}
