using System;
using System.Collections;
using System.DirectoryServices;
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
    }
}
