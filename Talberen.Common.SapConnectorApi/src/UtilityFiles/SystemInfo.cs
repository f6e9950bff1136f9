using System;
using System.Security.Principal;

namespace Talberen.Common.SapConnectorApi.UtilityFiles
{
    public static class SystemInfo
    {
        #region Admin Check

        /// <summary>
        /// Checks whether the currently logged in user has administrative privileges.
        /// </summary>
        /// <returns>Indicates if the logged in user has admin privileges.</returns>
        public static Boolean IsAdminUser()
        {
            // Any failure while getting the identity or checking the role is swallowed and
            // reported as false.
            try
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);

                // IsInRole checks the current token, so the result can differ between an elevated
                // and an unelevated process for the same user.
                if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Checks whether the currently logged in user is a power user.
        /// </summary>
        /// <returns>Indicates if the logged in user is a power user.</returns>
        public static Boolean IsPowerUser()
        {
            // Any failure while getting the identity or checking the role is swallowed and
            // reported as false.
            try
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);

                if (principal.IsInRole(WindowsBuiltInRole.PowerUser))
                {
                    return true;
                }
            }
            catch { }

            return false;
        }
        #endregion

        #region OS Check
        /// <summary>
        /// Enumerator defining the OS names.
        /// </summary>
        public enum OsName
        {
            /// <summary>
            /// The order of these members matters: IsUACEnabled compares them with the greater-than
            /// operator, so new members must be inserted in release order.
            /// </summary>
            Windows95,
            Windows98SecondEdition,
            Windows98,
            WindowsMe,
            WindowsNT3,
            WindowsNT4,
            Windows2000, //Based on Windows 5.0
            WindowsXP, //Based on Windows 5.1
            WindowsServer2003, //Based on Windows 5.2
            WindowsVista, // Based on Windows 6.0
            Windows7, //Based on Windows 6.1
            Windows8 //Based on Windows 6.2
        }

        /// <summary>
        /// Method to determining the OS.
        /// </summary>
        /// <returns>OS name</returns>
        public static OsName GetOSName()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            // WindowsXP is the fallback for any platform or version not matched below, including
            // unlisted minor versions before NT 6.
            OsName osName = OsName.WindowsXP;
            switch (osInfo.Platform)
            {
                case PlatformID.Win32Windows:
                    {
                        // On the Win32Windows platform, the minor version distinguishes the
                        // releases: 0, 10 and 90.
                        switch (osInfo.Version.Minor)
                        {
                            case 0:
                                osName = OsName.Windows95;
                                break;
                            case 10:
                                // Version.Revision is an integer, so this comparison is made
                                // against its decimal text.
                                if (osInfo.Version.Revision.ToString() == "2222A")
                                    osName = OsName.Windows98SecondEdition;
                                else
                                    osName = OsName.Windows98;
                                break;
                            case 90:
                                osName = OsName.WindowsMe;
                                break;
                        }
                        break;
                    }
                case PlatformID.Win32NT:
                    {
                        switch (osInfo.Version.Major)
                        {
                            case 3:
                                osName = OsName.WindowsNT3;
                                break;
                            case 4:
                                osName = OsName.WindowsNT4;
                                break;
                            case 5:
                                // Major 5 with a minor version other than 0, 1 or 2 keeps the
                                // WindowsXP default.
                                if (osInfo.Version.Minor == 0)
                                {
                                    osName = OsName.Windows2000;
                                }
                                else if (osInfo.Version.Minor == 1)
                                {
                                    osName = OsName.WindowsXP;
                                }
                                else if (osInfo.Version.Minor == 2)
                                {
                                    osName = OsName.WindowsServer2003;
                                }
                                break;
                            case 6:
                                if (osInfo.Version.Minor == 0)
                                {
                                    osName = OsName.WindowsVista;
                                }
                                else if (osInfo.Version.Minor == 1)
                                {
                                    osName = OsName.Windows7;
                                }
                                else if (osInfo.Version.Minor >= 2)
                                {
                                    osName = OsName.Windows8;
                                }
                                break;
                            default:
                                if (osInfo.Version.Major > 6)
                                {
                                    osName = OsName.Windows8;
                                }
                                break;
                        }
                        break;
                    }
            }

            return osName;
        }

        /// <summary>
        /// Checks whether the User account control(UAC) is on or off.
        /// </summary>
        /// <returns>A value indicating the UAC is enabled or not.</returns>
        public static Boolean IsUACEnabled()
        {
            Boolean result = false;

            // This relies on the declaration order of OsName: anything declared after
            // WindowsServer2003 means Vista or later. Versions GetOSName does not recognise report
            // WindowsXP, and so this returns false.
            if (SystemInfo.GetOSName() > OsName.WindowsServer2003)
            {
                RegistryHandler regHandler = new RegistryHandler();
                int isUacOn = regHandler.GetKeyValueInt(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System",
          "EnableLUA", Microsoft.Win32.Registry.LocalMachine);
                // Only an EnableLUA value of exactly 1 counts as enabled. A missing value gives -1
                // and therefore false.
                result = isUacOn == 1;
            }
            return result;
        }

        #endregion
    }
}
