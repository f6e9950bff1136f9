using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Xml.Linq;
using Talberen.Common.Logging;

namespace Talberen.Core.ClientUtility
{
    /// <nodoc/>
    public sealed class Utility
    {
        private Utility()
        {
        }

        #region "Local Functions"

        /// <summary>
        /// Checks a file name to see if it is really a URL (server path)
        /// </summary>
        /// <param name="pstrFilename">The file name to check</param>
        /// <returns>True if the string is a URL</returns>

        public static bool IsServerFile(string pstrFilename)
        {
            try
            {
                bool fblnHTTPPath = false;

                if (pstrFilename.StartsWith("HTTP://"
                    , StringComparison.OrdinalIgnoreCase) || pstrFilename.StartsWith("HTTPS://"
                    , StringComparison.OrdinalIgnoreCase))
                {
                    fblnHTTPPath = true;
                }

                return (fblnHTTPPath);
            }
            catch
            {
                TalberenLogger.Instance.LogError("Exception in IsServerFile.");
            }

            return false;
        }

        public static string RemoveEscSeqs(string pstrValue)
        {
            try
            {
                // Each control character is replaced by its two-character escape text. Existing
                // backslashes are left as they are, so the output cannot be unescaped without
                // ambiguity. A null input gives an empty string.
                pstrValue = pstrValue.Replace("\a", @"\a"); //0x07
                pstrValue = pstrValue.Replace("\b", @"\b"); //0x08
                pstrValue = pstrValue.Replace("\f", @"\f"); //0x0C
                pstrValue = pstrValue.Replace("\n", @"\n"); //0x0A
                pstrValue = pstrValue.Replace("\r", @"\r"); //0x0D
                pstrValue = pstrValue.Replace("\t", @"\t"); //0x09
                pstrValue = pstrValue.Replace("\v", @"\v"); //0x0B

                return pstrValue;
            }
            catch
            {
            }

            return String.Empty;
        }

        #endregion

        /// <summary>
        /// Check whether valid or not
        /// </summary>
        public static bool CheckForEnforcedNonFmValidate(XDocument shuttleRuleDoc, string tcode)
        {
            bool isValid = false;

            try
            {
                if (shuttleRuleDoc.Root.Element("EnforceNonFmValidation") != null &&
                    shuttleRuleDoc.Root.Element("EnforceNonFmValidation").Elements("Tcode").Count() > 0)
                {
                    // Tcode values are compared without regard to case. A missing root element or
                    // any other exception gives false.
                    IEnumerable<XElement> enumerable = from tCode in shuttleRuleDoc.Root.Element("EnforceNonFmValidation").Elements("Tcode")
                        where String.Compare(tCode.Value, tcode, true) == 0
                        select tCode;

                    if (enumerable.Count() > 0)
                    {
                        isValid = true;
                    }
                }
            }
            catch
            {
            }

            return isValid;
        }

        /// <summary>
        /// Get the status of trim option for data download in excel add to ShuttleRule.xml
        /// </summary>
        /// <returns>True if trim option is on </returns>
        public static bool GetTrimOptionForDataDownloadInExcel(XDocument shuttleRuleDoc)
        {
            bool isTrimOn = false;

            // A missing element or text that is not a boolean leaves trim off.
            if (shuttleRuleDoc.Root.Element("TrimDataOnDownloadToExcelInWFM") != null)
            { bool.TryParse(shuttleRuleDoc.Root.Element("TrimDataOnDownloadToExcelInWFM").Value, out isTrimOn); }

            return isTrimOn;
        }

        /// <summary>
        /// get the assemblytype of the client.
        /// </summary>
        public static AssemblyType GetAssemblyType()
        {
            ImageFileMachine iFlags;

            PortableExecutableKinds peKinds;

            AssemblyType assemblyType = AssemblyType._Any_Cpu;

            Assembly assembly = Assembly.GetExecutingAssembly();

            // Get PE kind and machine for the managed module.
            assembly.ManifestModule.GetPEKind(out peKinds, out iFlags);

            // Only exact flag combinations are matched. Any other PE kind, such as one with
            // unmanaged code, is reported as Any CPU.
            if (peKinds == PortableExecutableKinds.ILOnly)
            {
                // ANY CPU  
                assemblyType = AssemblyType._Any_Cpu;
            }
            else if (peKinds == (PortableExecutableKinds.ILOnly | PortableExecutableKinds.Required32Bit))
            {
                // 32 BIT
                assemblyType = AssemblyType._32_Bit;
            }
            else if (peKinds == (PortableExecutableKinds.ILOnly | PortableExecutableKinds.PE32Plus))
            {
                // 64 BIT
                assemblyType = AssemblyType._64_Bit;
            }

            return assemblyType;
        }

        /// <summary>
        /// Get the domain 
        /// </summary>
        public static string GetDomain(string userNameWithDoamin)
        {
            if (!string.IsNullOrEmpty(userNameWithDoamin))
            {
                string[] userName = userNameWithDoamin.Split('\\');

                if (userName.Length != 2)
                {
                    TalberenLogger.Instance.LogError("Username not correct in domain username format.");
                    throw new Exception(ClientData.Resources.CoreResourceLocator.Current.GetValue(ClientData.Resources.ResourceManagerName.CoreResourceManager, "IDM_UserNameNotCorrectDomain"));
                }

                return userName[0];
            }
            else
            {
                TalberenLogger.Instance.LogError("Username not correct in domain username format.");
                throw new Exception(ClientData.Resources.CoreResourceLocator.Current.GetValue(ClientData.Resources.ResourceManagerName.CoreResourceManager, "IDM_UserNameNotCorrectDomain"));
            }
        }

        /// <summary>
        /// Get the username.
        /// </summary>
        public static string GetUserName(string userNameWithDoamin)
        {
            if (!string.IsNullOrEmpty(userNameWithDoamin))
            {
                string[] userName = userNameWithDoamin.Split('\\');

                if (userName.Length != 2)
                {
                    TalberenLogger.Instance.LogError("Username not correct in domain username format.");
                    throw new Exception(ClientData.Resources.CoreResourceLocator.Current.GetValue(ClientData.Resources.ResourceManagerName.CoreResourceManager, "IDM_UserNameNotCorrectDomain"));
                }

                return userName[1];
            }
            else
            {
                TalberenLogger.Instance.LogError("Username not correct in domain username format.");
                throw new Exception(ClientData.Resources.CoreResourceLocator.Current.GetValue(ClientData.Resources.ResourceManagerName.CoreResourceManager, "IDM_UserNameNotCorrectDomain"));
            }
        }

        /// <summary>
        /// Change Bapi Log to Transaction Log.
        /// Convert all time elements from Double value to Date format.
        /// </summary>
        public static void ModifyTransactionElements(XElement logDoc)
        {
            if (logDoc != null)
            {
                if (logDoc.Element("BapiLog") != null)
                {
                    logDoc.Element("BapiLog").Name = "TransactionLog";
                }

                // If a JEMLog element exists it takes precedence over TransactionLog. The renaming
                // above has to come first so that an old BapiLog element is found under its new
                // name.
                XElement RegElement = logDoc.Element("TransactionLog");

                if (logDoc.Element("JEMLog") != null)
                {
                    RegElement = logDoc.Element("JEMLog");
                }

                if (RegElement != null)
                {
                    // Each of these five child elements must exist, or Value is read from null and
                    // throws.
                    string strTime = RegElement.Element("TotalManualTime").Value;
                    RegElement.Element("TotalManualTime").Value = ConvertToDateTime(strTime);

                    strTime = RegElement.Element("TotalTalberenTime").Value;
                    RegElement.Element("TotalTalberenTime").Value = ConvertToDateTime(strTime);

                    strTime = RegElement.Element("TimeSavedPerRecord").Value;
                    RegElement.Element("TimeSavedPerRecord").Value = ConvertToDateTime(strTime);

                    strTime = RegElement.Element("TotalTimeSaved").Value;
                    RegElement.Element("TotalTimeSaved").Value = ConvertToDateTime(strTime);

                    strTime = RegElement.Element("RunnerTime").Value;
                    RegElement.Element("RunnerTime").Value = ConvertToDateTime(strTime);
                }
            }
        }

        /// <summary>
        /// Convert the value to time span .
        /// </summary>
        public static string ConvertToDateTime(string time)
        {
            TimeSpan ts = new TimeSpan(0, 0, 0);

            if (time != null)
            {
                double _seconds = double.MinValue;

                if (double.TryParse(time, out _seconds))
                {
                    // TimeSpan.FromSeconds throws outside the TimeSpan range and on NaN.
                    // Out-of-range or unparseable input stays at zero and prints "00:00:00".
                    if (!double.IsNaN(_seconds) && !double.IsInfinity(_seconds) && !double.IsNegativeInfinity(_seconds) && !double.IsPositiveInfinity(_seconds) && _seconds > TimeSpan.MinValue.TotalSeconds && _seconds < TimeSpan.MaxValue.TotalSeconds)
                    {
                        ts = TimeSpan.FromSeconds(_seconds);
                    }
                }

                // TimeSpan.ToString prints a day part such as "1.02:03:04" once the span reaches a
                // day, so here hours are written as a running total. For example, 93784 seconds
                // gives "26:03:04".
                if (ts.TotalHours >= 24)
                {
                    return string.Format(((int)ts.TotalHours) + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00"));
                }
            }

            return ts.ToString();
        }

        /// <summary>
        /// Get the Application version number from MSI installation
        /// </summary>
        public static string GetAppVersionFromMSI()
        {
            string AppVersion = string.Empty;
            string MajorNMinorVersion = string.Empty;

            AssemblyInformationalVersionAttribute att = typeof(Utility).Assembly.GetCustomAttribute(typeof(AssemblyInformationalVersionAttribute)) as AssemblyInformationalVersionAttribute;

            if (att != null)
            {
                AppVersion = att.InformationalVersion;
            }

            if (!string.IsNullOrEmpty(AppVersion))
            {
                string[] arrVersionInfo = AppVersion.Split('.');

                int MajorVersion = 0, MinorVersion = 0, PatchVersion = 0;

                if (arrVersionInfo != null && arrVersionInfo.Length > 0)
                {
                    int.TryParse(arrVersionInfo[0], out MajorVersion);

                    if (arrVersionInfo.Length > 1)
                    {
                        int.TryParse(arrVersionInfo[1], out MinorVersion);
                    }

                    if (arrVersionInfo.Length > 2)
                    {
                        int.TryParse(arrVersionInfo[2], out PatchVersion);
                    }
                }

                // Missing or non-numeric parts count as zero, and a zero patch number is left out.
                // For example, "3.1.0" gives "3.1" and "3.1.4" gives "3.1.4".
                MajorNMinorVersion = MajorVersion + "." + MinorVersion;

                if (PatchVersion > 0)
                {
                    MajorNMinorVersion = MajorNMinorVersion + "." + PatchVersion;
                }
            }

            return MajorNMinorVersion;
        }

        /// <summary>
        /// Get the Application version number in int from MSI installation
        /// </summary>
        public static int GetAppVersionIntFromMSI()
        {
            string AppVersion = string.Empty;

            AssemblyInformationalVersionAttribute att = typeof(Utility).Assembly.GetCustomAttribute(typeof(AssemblyInformationalVersionAttribute)) as AssemblyInformationalVersionAttribute;

            if (att != null)
            {
                AppVersion = att.InformationalVersion;

                if (!string.IsNullOrEmpty(AppVersion))
                {
                    string[] arrVersionInfo = AppVersion.Split('.');

                    // This expects at least three dot-separated parts, or indexing throws. The
                    // third part is padded or cut to two digits, so "2.5.3" becomes 2530 and
                    // "2.5.123" becomes 2512.
                    int iMajorVersion = Convert.ToInt32(arrVersionInfo[0]);
                    int iMinorVersion = Convert.ToInt32(arrVersionInfo[1]);

                    if (arrVersionInfo[2].Length == 1)
                        arrVersionInfo[2] = arrVersionInfo[2] + "0";

                    return Convert.ToInt32(iMajorVersion.ToString() + iMinorVersion.ToString() + arrVersionInfo[2].Substring(0, 2));
                }
            }

            return 0;
        }

        /// <summary>
        /// Whether a particular URL exists or not
        /// </summary>
        public static bool URLExists(string url)
        {
            bool exists = true;

            System.Net.HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.Credentials = CredentialCache.DefaultCredentials;
            req.Method = "GET";
            req.Timeout = 1200;

            //Setting the Request method HEAD, you can also use GET too.
            req.Method = "HEAD";
            //Getting the Web Response.
            try
            {
                using (System.Net.WebResponse webres = req.GetResponse())
                {
                }
            }
            catch { exists = false; }

            return exists;
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Gets the OS version of the computer
        /// </summary>
        public static OsName OsVersionName
        {
            get
            {
                TalberenLogger.Instance.LogDebug("Getting name of the operating system running on this computer");

                OperatingSystem osInformation = Environment.OSVersion;

                // Platforms or versions that are not matched below are reported as Windows XP.
                OsName osVersion = OsName.WindowsXP;

                switch (osInformation.Platform)
                {
                    case PlatformID.Win32Windows:
                        switch (osInformation.Version.Minor)
                        {
                            case 0:
                                osVersion = OsName.Windows95;
                                break;
                            case 10:
                                // Revision is an int, so its string never holds letters and this
                                // comparison is always false.
                                if (osInformation.Version.Revision.ToString() == "2222A")
                                {
                                    osVersion = OsName.Windows98SecondEdition;
                                }
                                else
                                {
                                    osVersion = OsName.Windows98;
                                }
                                break;
                            case 90:
                                osVersion = OsName.WindowsMe;
                                break;
                        }
                        break;

                    case PlatformID.Win32NT:
                        switch (osInformation.Version.Major)
                        {
                            case 3:
                                osVersion = OsName.WindowsNT3;
                                break;
                            case 4:
                                osVersion = OsName.WindowsNT4;
                                break;
                            case 5:
                                if (osInformation.Version.Minor == 0)
                                {
                                    osVersion = OsName.Windows2000;
                                }
                                else if (osInformation.Version.Minor == 1)
                                {
                                    osVersion = OsName.WindowsXP;
                                }
                                else if (osInformation.Version.Minor == 2)
                                {
                                    osVersion = OsName.WindowsServer2003;
                                }
                                break;
                            case 6:
                                if (osInformation.Version.Minor == 0)
                                {
                                    osVersion = OsName.WindowsVista;
                                }
                                else if (osInformation.Version.Minor < 2)
                                {
                                    osVersion = OsName.Windows7;
                                }
                                else
                                {
                                    osVersion = OsName.Windows8;
                                }
                                break;
                            case 10:
                                if (osInformation.Version.Minor == 0)
                                {
                                    osVersion = OsName.Windows10;
                                }
                                break;
                        }
                        break;
                }

                TalberenLogger.Instance.LogDebug("Getting name of the operating system running on this computer : Success");

                return osVersion;
            }
        }

        /// <summary>
        /// Is Admin User?
        /// </summary>
        public static bool IsAdminUser()
        {
            TalberenLogger.Instance.LogDebug("Checking if user is admin or not");

            try
            {
                WindowsIdentity userIdentity = WindowsIdentity.GetCurrent();

                WindowsPrincipal userPrincipal = new WindowsPrincipal(userIdentity);

                if (userPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    TalberenLogger.Instance.LogDebug("User is admin");
                    return true;
                }
            }
            catch (Exception excep)
            {
                TalberenLogger.Instance.LogWarning(excep.Message, excep);
            }

            TalberenLogger.Instance.LogDebug("User is not admin");

            return false;
        }

        /// <summary>
        /// Is Power User An Admin
        /// </summary>
        public static bool IsPowerUser()
        {
            TalberenLogger.Instance.LogDebug("Checking if user is admin or not");

            try
            {
                WindowsIdentity userIdentity = WindowsIdentity.GetCurrent();

                WindowsPrincipal userPrincipal = new WindowsPrincipal(userIdentity);

                if (userPrincipal.IsInRole(WindowsBuiltInRole.PowerUser))
                {
                    TalberenLogger.Instance.LogDebug("User is admin");
                    return true;
                }
            }
            catch (Exception excep)
            {
                TalberenLogger.Instance.LogWarning(excep.Message, excep);
            }

            TalberenLogger.Instance.LogDebug("User is not admin");

            return false;
        }

        /// <summary>
        /// Is UAC Enabled
        /// </summary>
        public static bool IsUACEnabled()
        {
            TalberenLogger.Instance.LogDebug("Checks if user account control enabled, returns boolean");
            bool Status = false;

            // This depends on the declared order of OsName. Windows versions ranked after Server
            // 2003 read EnableLUA, and earlier ones are always reported as having UAC off.
            if (OsVersionName > OsName.WindowsServer2003)
            {
                int value = UtilityFunctions.GetKeyValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", @"EnableLUA", Microsoft.Win32.Registry.LocalMachine);

                // GetKeyValue returns the first character's code of the text read, so this
                // compares it against 1.
                if (value == 1)
                {
                    TalberenLogger.Instance.LogDebug("User account control Enabled");
                    Status = true;
                }
            }

            TalberenLogger.Instance.LogDebug("Checks if user account control enabled : Success");
            return Status;
        }
    }

    public static class ExtensionMethods
    {
        public static string GetDescription(this Enum value)
        {
            // For a value with no single named field, such as combined flags, field is null.
            var field = value.GetType().GetField(value.ToString());
            var attribute = Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute)) as System.ComponentModel.DescriptionAttribute;
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }

    /// <summary>
    /// Utility functions
    /// </summary>
    public sealed class UtilityFunctions
    {
        private UtilityFunctions()
        {
        }

        #region "Local Functions"

        ///<summary>
        ///Closes a _Open Registry key.
        ///</summary>
        ///
        ///<param name="hKey">
        ///Handle of the key to close.
        ///</param>

        [System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint = "RegCloseKey")]
        private static extern int RegCloseKey_DllImport(UIntPtr hKey);

        ///<summary>
        ///Creates a key. If the key already exists, it is opened.
        ///</summary>
        ///
        ///<param name="hKey">
        ///Handle of an open key or one of the pre-defined RegistryKey values.
        ///</param>
        ///
        ///<param name="subKey">
        ///Name of subKey that this function opens or creates.
        ///</param>
        ///
        ///<param name="options">
        ///Reserved (should be zero).
        ///</param>
        ///
        ///<param name="lpClass">
        ///Class field (should be null).
        ///</param>
        ///
        ///<param name="regoptions">
        ///Option flags: unused or volatile or backup restore.
        ///</param>
        ///
        ///<param name="sam">
        ///Access rights specified with ACCESS_MASK constants.
        ///</param>
        ///
        ///<param name="lpSecurityAttributes">
        ///Pointer to the structure containing security attributes.
        ///</param>
        ///
        ///<param name="phkResult">
        ///Buffer that receives the handle of the opened SubKey.
        ///</param>
        ///
        ///<param name="lpdwDisposition">
        ///Buffer that receives the disposition value
        ///</param>
        [System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint = "RegCreateKeyEx", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int RegCreateKeyEx_DllImport(UIntPtr hKey, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string subKey, uint options
            , [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string lpClass, uint regoptions
            , int sam, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string lpSecurityAttributes
            , out IntPtr phkResult, out IntPtr lpdwDisposition);

        ///<summary>
        ///Opens the specified key.
        ///</summary>
        ///
        ///<param name="hKey">
        ///Handle of an open key or one of the pre-defined RegistryKey values.
        ///</param>
        ///
        ///<param name="subKey">
        ///Name of subKey that this function opens.
        ///</param>
        ///
        ///<param name="options">
        ///Reserved (should be zero).
        ///</param>
        ///
        ///<param name="sam">
        ///Access rights specified with ACCESS_MASK constants.
        ///</param>
        ///
        ///<param name="phkResult">
        ///Buffer that receives the handle of the opened SubKey.
        ///</param>
        [System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int RegOpenKeyEx_DllImport(UIntPtr hKey
            , [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string subKey
            , uint options, int sam, out IntPtr phkResult);

        ///<summary>
        ///Queries value.
        ///</summary>
        ///
        ///<param name="hKey">
        ///Handle of an open key or one of the pre-defined RegistryKey values.
        ///</param>
        ///
        ///<param name="lpValueName">
        ///Name of the value to query.
        ///</param>
        ///
        ///<param name="lpReserved">
        ///Reserved (should be zero).
        ///</param>
        ///
        ///<param name="lpType">
        ///type flag, specifies type of buffer.
        ///</param>
        ///
        ///<param name="lpData">
        ///Buffer that receives the register value.
        ///</param>
        ///
        ///<param name="lpcbData">
        ///specifies buffer size.
        ///</param>
        [System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int RegQueryValueEx_DllImport(IntPtr hKey
             , [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string lpValueName
            , int lpReserved, out uint lpType
            , [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] System.Text.StringBuilder lpData, ref uint lpcbData);

        ///<summary>
        ///sets value.
        ///</summary>
        ///
        ///<param name="hKey">
        ///Handle of an open key or one of the pre-defined RegistryKey values.
        ///</param>
        ///
        ///<param name="subKey">
        ///Name of the value to set.
        ///</param>
        ///
        ///<param name="res">
        ///Reserved (should be zero).
        ///</param>
        ///
        ///<param name="dwType">
        ///type flag, specifies type of buffer.
        ///</param>
        ///
        ///<param name="lpData">
        ///Buffer that holds the value to set.
        ///</param>
        ///
        ///<param name="cbData">
        ///specifies buffer size.
        ///</param>
        [System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint = "RegSetValueEx", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int RegSetValueEx_DllImport(IntPtr hKey
            , [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string subKey
            , int res, int dwType, ref uint lpData, int cbData);

        #endregion

        public static bool CheckFileSystemPermission(string filename, FileSystemRights fileSystemRight)
        {

            try
            {
                if (File.Exists(filename))
                {
                    FileSecurity fileSecurity = File.GetAccessControl(filename);

                    AuthorizationRuleCollection rules = fileSecurity.GetAccessRules(true, true, typeof(NTAccount));

                    WindowsIdentity identity = WindowsIdentity.GetCurrent();
                    WindowsPrincipal principal = new WindowsPrincipal(identity);

                    // Only deny rules for roles the current user holds are checked, and only when
                    // they cover every requested right. Allow rules are not checked, and a missing
                    // file or any exception also gives true.
                    foreach (FileSystemAccessRule rule in rules)
                    {
                        if (principal.IsInRole(rule.IdentityReference.Value))
                        {
                            if (rule.AccessControlType == AccessControlType.Deny)
                            {
                                if ((rule.FileSystemRights & fileSystemRight) == fileSystemRight)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                TalberenLogger.Instance.LogError(err.Message, err);
            }

            return true;
        }

        /// <summary>
        /// Get the key value from registry.
        /// </summary>
        /// <param name="strSubKey">SubKey.</param>
        /// <param name="strKey">Key.</param>
        /// <param name="pobjBaseRegistryKey">BaseRegistry Key.</param>
        /// <returns>Key Value.</returns>
        public static int GetKeyValue(string strSubKey, string strKey, Microsoft.Win32.RegistryKey pobjBaseRegistryKey)
        {
            UIntPtr _Key;

            if (pobjBaseRegistryKey == Microsoft.Win32.Registry.LocalMachine)
            {
                // These are the predefined root handles: this value for HKEY_LOCAL_MACHINE, the
                // one in the else branch for HKEY_CURRENT_USER. Any other base key falls through
                // to the current-user root.
                _Key = (UIntPtr)0x80000002;
            }
            else
            {
                _Key = (UIntPtr)0x80000001;
            }

            IntPtr _Open;
            uint _Type;
            uint _Length = 0;
            StringBuilder _Data = new StringBuilder(1024);
            int _Result;

            // The access mask adds a registry-view flag to plain query access, except on Windows
            // 2000 or in a 64-bit process, where only query access is asked for. WriteKeyValue
            // uses the same test, so change the two together.
            if (SystemInfo.OsVersionName == OsName.Windows2000 || IntPtr.Size == 8)
            {
                RegOpenKeyEx_DllImport(_Key, strSubKey, 0, 0x1, out _Open);
            }
            else
            {
                RegOpenKeyEx_DllImport(_Key, strSubKey, 0, 0x201, out _Open);
            }

            // The first query runs with a length of zero, which asks Windows for the required
            // buffer size; the second call uses that size to read the data itself. Removing either
            // call leaves nothing read into the buffer.
            RegQueryValueEx_DllImport(_Open, strKey, 0, out _Type, _Data, ref _Length);
            _Data.EnsureCapacity((int)(_Length / 2) + 1);
            RegQueryValueEx_DllImport(_Open, strKey, 0, out _Type, _Data, ref _Length);

            if (_Data.Length == 0)
            {
                _Result = -1;
            }
            else
            {
                // Only the first character of the returned buffer becomes the result, as its
                // character code. A result of -1 means nothing was read.
                _Result = Convert.ToInt32(_Data[0]);
            }

            return _Result;
        }


        /// <summary>
        /// Get the value of the key as a string
        /// </summary>
        public static string GetKeyValueString(string pstrSubKey, string pstrKey, Microsoft.Win32.RegistryKey pobjBaseRegistryKey)
        {
            System.Text.StringBuilder _Data = ReadKeyData(pstrSubKey, pstrKey, pobjBaseRegistryKey);
            string dataToReturn = string.Empty;

            if (_Data.Length != 0)
            {
                dataToReturn = _Data.ToString();
            }

            return dataToReturn;
        }

        /// <summary>
        /// Checks if the subkey exists or not.
        /// </summary>
        /// <param name="strSubKey">Subkey</param>
        /// <param name="pobjBaseRegistryKey">BaseRegistry Key</param>
        /// <returns>boolean.</returns>
        public static bool SubKeyExists(string strSubKey, Microsoft.Win32.RegistryKey pobjBaseRegistryKey)
        {
            UIntPtr _Key;

            bool _returnValue = false;

            if (pobjBaseRegistryKey == Microsoft.Win32.Registry.LocalMachine)
            {
                _Key = (UIntPtr)0x80000002;
            }
            else
            {
                _Key = (UIntPtr)0x80000001;
            }

            IntPtr _Open;
            int _Result = 0;

            // Like GetKeyValue, this test includes the 64-bit process check, so a 64-bit
            // process asks for plain query access here.
            if (SystemInfo.OsVersionName == OsName.Windows2000 || IntPtr.Size == 8)
            {
                _Result = RegOpenKeyEx_DllImport(_Key, strSubKey, 0, 0x1, out _Open);
            }
            else
            {
                _Result = RegOpenKeyEx_DllImport(_Key, strSubKey, 0, 0x201, out _Open);
            }

            // A return code of zero from RegOpenKeyEx means the key opened. Any other code is
            // reported as a missing key.
            if (_Result == 0)
            {
                _returnValue = true;
            }

            return _returnValue;
        }

        /// <summary>
        /// Write the key value to registry.
        /// </summary>
        /// <param name="pstrSubKey">SubKey.</param>
        /// <param name="pstrKey">Key.</param>
        /// <param name="pintValue">Value.</param>
        /// <param name="pobjBaseRegistryKey">BaseRegistry Key.</param>
        /// <returns>False if the value does not exist and no new key is requested.</returns>
        public static bool WriteKeyValue(string pstrSubKey, string pstrKey, int pintValue, Microsoft.Win32.RegistryKey pobjBaseRegistryKey, bool pblnNewKey)
        {
            bool result = false;

            // A value of -1 from GetKeyValue means nothing was read. An absent value is written
            // only when the caller asks for a new key.
            if (UtilityFunctions.GetKeyValue(pstrSubKey, pstrKey, pobjBaseRegistryKey) != -1 || pblnNewKey)
            {
                UIntPtr _Key;

                if (pobjBaseRegistryKey == Microsoft.Win32.Registry.LocalMachine)
                {
                    _Key = (UIntPtr)0x80000002;
                }
                else
                {
                    _Key = (UIntPtr)0x80000001;
                }

                uint _Options = 0;
                IntPtr _Open;
                IntPtr _Dword;
                // Type code 4 is a 32-bit DWORD, and the 4-byte size passed below matches the uint
                // being written.
                int _REG_SZ = 0x0004;
                uint _Value = (uint)pintValue;
                int _Result = 0;

                if (SystemInfo.OsVersionName == OsName.Windows2000 || IntPtr.Size == 8)
                {
                    _Result = RegCreateKeyEx_DllImport(_Key, pstrSubKey, 0, null, _Options, 0x2, null, out _Open, out _Dword);
                }
                else
                {
                    _Result = RegCreateKeyEx_DllImport(_Key, pstrSubKey, 0, null, _Options, 0x202, null, out _Open, out _Dword);
                }

                if (_Result == 0)
                {
                    _Result = RegSetValueEx_DllImport(_Open, pstrKey, 0, _REG_SZ, ref _Value, 4);
                }

                // The handle passed here is the predefined root, not the key handle opened above.
                RegCloseKey_DllImport(_Key);

                // _Result holds the return code of the create call, or of the set call once the
                // key is open, so this branch returns true only when both succeeded.
                return _Result == 0;
            }

            return result;
        }

        /// <summary>
        /// Read the key data from registry.
        /// </summary>
        private static System.Text.StringBuilder ReadKeyData(string pstrSubKey, string pstrKey, Microsoft.Win32.RegistryKey pobjBaseRegistryKey)
        {
            UIntPtr _Key;

            if (pobjBaseRegistryKey == Microsoft.Win32.Registry.LocalMachine)
            {
                _Key = (UIntPtr)0x80000002;
            }
            else
            {
                _Key = (UIntPtr)0x80000001;
            }

            IntPtr _Open;
            uint _Type;
            uint _Length = 0;
            StringBuilder _Data = new StringBuilder(1024);

            try
            {
                if (SystemInfo.OsVersionName == OsName.Windows2000 || IntPtr.Size == 8)
                {
                    RegOpenKeyEx_DllImport(_Key, pstrSubKey, 0, 0x1, out _Open);
                }
                else
                {
                    RegOpenKeyEx_DllImport(_Key, pstrSubKey, 0, 0x201, out _Open);
                }

                // The first query runs with a length of zero and only fills in the needed size;
                // the second call reads the data with that size. Both calls are needed.
                RegQueryValueEx_DllImport(_Open, pstrKey, 0, out _Type, _Data, ref _Length);
                _Data.EnsureCapacity((int)(_Length / 2) + 1);
                RegQueryValueEx_DllImport(_Open, pstrKey, 0, out _Type, _Data, ref _Length);
            }
            catch
            {
                throw;
            }

            return _Data;
        }
    }
}
