/*
 * Grants or updates permissions on the current item for a set of users drawn from workflow
 * arguments. OnWorkFlowEvent reads comma-separated user and group names, a mode and a permission
 * name. SetPermission resolves the names to user ids, parses the mode and the role mask, and
 * passes them with ItemId to the authorization service. A user or group name that fails to resolve
 * aborts with a WorkflowException before any update. The bool returned by the authorization
 * service becomes the plugin's result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using MelriTro.SharedInfra.Models;
using MelriTro.DAL;
using System.Collections;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.Plugins
{
    public class SetitemPermission : PluginCommon, IWFPluginAction
    {
        private ILogger logger = null;
        private const string PERMISSION = "Permission";

        public SetitemPermission(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<SetitemPermission>(loggerFactory);
        }

        /// <summary>
        /// OnWorkflowEvent.
        /// </summary>
        public bool OnWorkFlowEvent()
        {
            this.logger.LogDebug("Entering");
            Hashtable symTable = new Hashtable();
            var values = ParseArguments(arguments, true);
            var strUserId = ArgString(values, "username");
            var strGroupId = ArgString(values, "groupname");
            var mode = ArgString(values, "mode");
            var strPermission = ArgString(values, "permission");
            string[] username = null;
            string[] groupname = null;

            if (!String.IsNullOrEmpty(strUserId))
            {
                // Split does not trim, so "ann, bob" yields "ann" and " bob", and the space stays
                // part of the second name.
                username = strUserId.Split(',');
            }
            if (!String.IsNullOrEmpty(strGroupId))
            {
                groupname = strGroupId.Split(',');
            }
            // A missing username or groupname argument leaves that array null, which SetPermission
            // reads as nothing to resolve from that source.
            bool isPermissionSet = SetPermission(username, groupname, strPermission, mode);
            this.logger.LogDebug("Exiting");
            return isPermissionSet;
        }

        #region Private Methods
        private bool SetPermission(string[] theUserNames, string[] theGroupNames, string thePermissions, string Permissiontype)
        {

            bool retval = false;
            var Permission = 0L;
            // The mode text must be an EnumPermissionUpdate member name or number, matched with
            // case; its integer value selects the update kind, and only values 0 and 1 read the
            // permission mask.
            var permission = (int)(Enum.Parse(typeof(EnumPermissionUpdate), Permissiontype));
            List<string> Userlist = new List<string>();
            List<Guid> UserId = new List<Guid>();
            if (theUserNames != null)
            {
                // Duplicates are removed first so that the count compared with the returned ids is
                // the number of distinct names; if the returned id count differs, Invalid_User is
                // thrown.
                Userlist = theUserNames.Distinct().ToList<string>();
                var result = Task.Run<ServiceResponse<List<Guid>>>(async () => await userService.GetByNames(Userlist));
                UserId = result.Result.Result;

                if (Userlist.Count() == UserId.Count())
                {
                    if (permission == 1 || permission == 0)
                    {
                        if (thePermissions != null)
                        {
                            // With mode 0 or 1 the permission name becomes the EnumRoleMask value;
                            // without a permission argument the mask stays 0 and only a message is
                            // logged.
                            Permission = (long)(Enum.Parse(typeof(EnumRoleMask), thePermissions));
                        }
                        else
                        {
                            this.logger.LogInformation("Permission is missing");
                        }
                    }
                }
                else
                    throw new WorkflowException("Invalid_User", "Invalid_User");
            }

            if (theGroupNames != null)
            {
                // Groups are looked up by name only under the SSID of the teamspace in the current
                // context.
                var response = Task.Run<ServiceResponse<TeamSpaceModel>>(async () => await teamSpaceService.GetById(finxContext.TeamspaceId.Value));
                var teamspace = response.Result.Result;

                var result = Task.Run<List<DAL.Group>>(async () => await groupService.GroupAndUsersForMultipleGroupsByName(theGroupNames, new Guid[] { teamspace.SSID }));
                var group = result.Result;

                if (group.Count() == theGroupNames.Distinct().Count<string>())
                {
                    foreach (Group oGroup in group)
                    {
                        // Members of each matched group are appended to the same id list, so a
                        // user named directly and also through a group appears twice.
                        UserId.AddRange(oGroup.Users.Select<User, Guid>(x => x.UserId));
                    }
                    if (permission == 1 || permission == 0)
                    {
                        if (thePermissions != null)
                        {
                            Permission = (long)(Enum.Parse(typeof(EnumRoleMask), thePermissions));
                        }
                        else
                        {
                            this.logger.LogInformation("Permission is missing");
                        }
                    }
                }
                else
                    throw new WorkflowException("Invalid_Group", "Invalid_Group");
            }

            // An empty list is replaced by null before the call, so the service receives null when
            // no names were given or all matched groups are empty.
            if (!UserId.Any())
                UserId = null;

            retval = authorizationService.UpdateDataItemPermission(UserId, ItemId, Permission, permission);

            return retval;

        }
        #endregion
    }
}
