using System;
using System.Collections;
using System.Data;
using System.DirectoryServices;
using System.Security.Principal;
using Microsoft.SharePoint;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>Local (computer) accounts of Windows, through the WinNT directory provider.</summary>
    public static class Win32API
    {
        /// <summary>Names of the local groups of this computer that the user is a member of.</summary>
        public static ArrayList GetCompGroupOfUsers(SPUser pobjSPUser)
        {
            ArrayList alGroups = new ArrayList();
            string strUserPath = "WinNT://" + pobjSPUser.LoginName.Substring(pobjSPUser.LoginName.LastIndexOf('|') + 1).Replace('\\', '/');
            using (DirectoryEntry objComputer = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer"))
            {
                foreach (DirectoryEntry objGroup in objComputer.Children)
                {
                    if (objGroup.SchemaClassName == "group" && (bool)objGroup.Invoke("IsMember", strUserPath))
                        alGroups.Add(objGroup.Name);
                }
            }
            return alGroups;
        }

        /// <summary>Logins ("DOMAIN\name") of the members of a local group of this computer, given as its SharePoint user.</summary>
        private static ArrayList GetCompGroupMembers(SPUser pobjGroup)
        {
            ArrayList alMembers = new ArrayList();
            string strGroupName = pobjGroup.LoginName.Substring(pobjGroup.LoginName.LastIndexOf('\\') + 1);
            using (DirectoryEntry objGroup = new DirectoryEntry("WinNT://" + Environment.MachineName + "/" + strGroupName + ",group"))
            {
                foreach (object objMember in (IEnumerable)objGroup.Invoke("Members"))
                {
                    using (DirectoryEntry objEntry = new DirectoryEntry(objMember))
                    {
                        SecurityIdentifier objSid = new SecurityIdentifier((byte[])objEntry.Properties["objectSid"].Value, 0);
                        alMembers.Add(objSid.Translate(typeof(NTAccount)).ToString());
                    }
                }
            }
            return alMembers;
        }

        /// <summary>
        /// The members of a local group as reviewer rows (SHUTTLEUSERNAME, Type), leaving out
        /// pstrExcludeUserName unless self-approval is allowed.
        /// </summary>
        public static DataTable GetReviewersFromCompGroup(SPUser pobjSPUser, bool pblnAllowSelfApproval, string pstrExcludeUserName)
        {
            DataTable dtblReviewers = new DataTable();
            dtblReviewers.Columns.Add("SHUTTLEUSERNAME");
            dtblReviewers.Columns.Add("Type");
            foreach (string strMember in GetCompGroupMembers(pobjSPUser))
            {
                if (!pblnAllowSelfApproval && strMember.Equals(pstrExcludeUserName, StringComparison.InvariantCultureIgnoreCase))
                    continue;
                dtblReviewers.Rows.Add(strMember, pobjSPUser.LoginName + "@ComputerGroupUser");
            }
            return dtblReviewers;
        }

        /// <summary>The members of a local group as rows of the users-by-role table.</summary>
        public static DataTable GetUsersFromCompGroup(SPUser pobjSPUser, string pstrRole)
        {
            DataTable dtblUsers = new DataTable();
            foreach (string strColumn in new[] { "UserId", "UserName", "Role", "Group", "GroupType" })
                dtblUsers.Columns.Add(strColumn);
            foreach (string strMember in GetCompGroupMembers(pobjSPUser))
                dtblUsers.Rows.Add(strMember, strMember, pstrRole, pobjSPUser.LoginName, "ComputerGroup User");
            return dtblUsers;
        }
    }
}
