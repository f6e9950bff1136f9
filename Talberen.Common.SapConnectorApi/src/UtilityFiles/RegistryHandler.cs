using System;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Talberen.Common.SapConnectorApi.UtilityFiles
{
    public sealed class RegistryHandler
    {
        #region Registry Api DLLs imports --

        /// <summary>
        /// /Opens the specified Registry key and retrieve its handle.
        /// </summary>
        /// <param name="hKey">A handle to the Registry Key.</param>
        /// <param name="subKey">The sub key.</param>
        /// <param name="options">registry options.</param>
        /// <param name="sam">sam.</param>
        /// <param name="phkResult">Result of operation.</param>
        /// <returns>Returns the handle of opened key</returns>
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx")]
        private static extern int RegOpenKeyEx_DllImport(System.UIntPtr hKey, string subKey, uint options, int sam, out IntPtr phkResult);

        /// <summary>
        /// Sets the contents of the specified Registry key and value.
        /// </summary>
        /// <param name="hKey">A handle to an open Registry key.</param>
        /// <param name="subKey">The name of the key to be opened. the subkey is used to access the Registry key.
        /// Even though subkey is declared as a constant string, 
        /// it need not remain a constant
        /// because the string parameter marshaling temporarily
        /// changes the const specification.
        /// For this reason, a violation of const 
        /// will not occur when the function is called.</param>
        /// <param name="res">Reserved</param>
        /// <param name="dwType">Registry type</param>
        /// <param name="lpData">Contents of the value to be set.</param>
        /// <param name="cbData">size of the contents </param>
        /// <returns>windows error code if failes</returns>
        [DllImport("advapi32.dll", EntryPoint = "RegSetValueEx")]
        private static extern int RegSetValueEx_DllImport(IntPtr hKey, string subKey, int res, int dwType, ref byte lpData, int cbData);

        /// <summary>
        /// Retrieves the type and value of the specified value name associated with an opened Registry key.
        /// </summary>
        /// <param name="hKey">Handle to the opened key.</param>
        /// <param name="lpValueName">name of the value to be queried</param>
        /// <param name="lpReserved">reserved</param>
        /// <param name="lpType">type of the Registry key</param>
        /// <param name="lpData">Contents of the value to be queried</param>
        /// <param name="lpcbData">size of the contents</param>
        /// <returns>if failes then windows error code</returns>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx")]
        private static extern int RegQueryValueEx_DllImport(IntPtr hKey, string lpValueName, int lpReserved, out uint lpType, StringBuilder lpData, ref uint lpcbData);

        /// <summary>
        /// Creates the specified Registry key, if it already doesn't exist. 
        /// If the key already exists, the function opens it.
        /// </summary>
        /// <param name="hKey">A handle to an open Registry key.</param>
        /// <param name="subKey">The name of a subkey that this function opens or creates.</param>
        ///  <param name="options">Reserved; must be zero.</param>
        /// <param name="lpClass">The user-defined class type of this key. This parameter may be ignored.</param>
        /// <param name="regoptions">special options flag used to create the key.</param>
        /// <param name="sam">A mask that specifies the access rights for the key.</param>
        /// <param name="lpSecurityAttributes">A pointer to a SECURITY_ATTRIBUTES structure.</param>
        /// <returns>returns the result of operation.</returns>
        [DllImport("advapi32.dll", EntryPoint = "RegCreateKeyEx")]
        private static extern int RegCreateKeyEx_DllImport(System.UIntPtr hKey, string subKey, uint options, string lpClass, uint regoptions,
            int sam, string lpSecurityAttributes, out IntPtr phkResult, out IntPtr lpdwDisposition);

        /// <summary>
        /// Closes a handle to the specified Registry key.
        /// </summary>
        /// <param name="hKey">A handle of Registry key to close.</param>
        /// <returns>value indicating success or failure.</returns>
        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey")]
        private static extern int RegCloseKey_DllImport(System.UIntPtr hKey);

        #endregion

        #region Helper Methods

        /// <summary>
        /// Gets the value of the key
        /// </summary>
        /// <param name="pstrSubKey">sub key</param>
        /// <param name="pstrKey">Key</param>
        /// <param name="pobjBaseRegistryKey">either Registry.LocalMachine or Registry.CurrentUser</param>
        /// <returns>value of the key if exist else empty string</returns>
        public String GetKeyValueString(String pstrSubKey, String pstrKey, RegistryKey pobjBaseRegistryKey)
        {
            // An empty buffer yields String.Empty rather than null.
            StringBuilder strKeyValue = GetKeyValue(pstrSubKey, pstrKey, pobjBaseRegistryKey);
            String result = String.Empty;
            if (strKeyValue.Length != 0)
            {
                result = strKeyValue.ToString();
            }
            return result;
        }

        public int GetKeyValueInt(String pstrSubKey, String pstrKey, RegistryKey pobjBaseRegistryKey)
        {
            StringBuilder strKeyValue = GetKeyValue(pstrSubKey, pstrKey, pobjBaseRegistryKey);
            // -1 is returned when the buffer is empty, so callers can tell a missing value apart
            // from 0.
            int result = -1;
            if (strKeyValue.Length != 0)
            {
                // Returns the numeric code of the first UTF-16 character, not a parsed number. For
                // a DWORD of 1 the bytes are 01 00 00 00, so the first character is U+0001 and the
                // result is 1. Larger values yield only their low 16 bits.
                result = Convert.ToInt32(strKeyValue[0]);
            }
            return result;
        }

        /// <summary>
        /// Reads a registry value as raw bytes into a UTF-16 text buffer under the root chosen by
        /// pobjBaseRegistryKey. An empty buffer means the open or the query produced no data.
        /// </summary>
        private StringBuilder GetKeyValue(String pstrSubKey, String pstrKey, RegistryKey pobjBaseRegistryKey)
        {
            UIntPtr hKey;
            if (pobjBaseRegistryKey == Registry.LocalMachine)
            {
                // 0x80000002 is the predefined HKEY_LOCAL_MACHINE handle. Any base key other than
                // Registry.LocalMachine falls through to HKEY_CURRENT_USER (0x80000001).
                hKey = new UIntPtr(0x80000002);
            }
            else
            {
                hKey = new UIntPtr(0x80000001);
            }
            IntPtr hkRes;
            uint valueType;
            uint length = 0;
            StringBuilder value = new StringBuilder(1024);


            try
            {
                int result;
                //call the first time to determine how large the buffer needs to be
                if (SystemInfo.GetOSName() == SystemInfo.OsName.Windows2000)
                {
                    // Windows 2000 gets plain KEY_QUERY_VALUE (1) without the WOW64 view flag.
                    result = RegOpenKeyEx_DllImport(hKey, pstrSubKey, 0, 1, out hkRes);
                }
                else
                {
                    // 0x101 is KEY_QUERY_VALUE combined with KEY_WOW64_64KEY, so a 32-bit process
                    // reads the 64-bit view of the registry rather than the redirected one.
                    result = RegOpenKeyEx_DllImport(hKey, pstrSubKey, 0, 0x101, out hkRes);
                }
                // The first query passes a length of zero, so it only reports the required size in
                // bytes into length. The second query uses that size to fill the buffer.
                result = RegQueryValueEx_DllImport(hkRes, pstrKey, 0, out valueType, value, ref length);
                value.EnsureCapacity((int)(length / 2) + 1);
                result = RegQueryValueEx_DllImport(hkRes, pstrKey, 0, out valueType, value, ref length);
            }
            catch (Exception exp)
            {
                throw exp;
            }

            // The handle is converted from IntPtr to UIntPtr to match the RegCloseKey signature
            // declared above.
            RegCloseKey_DllImport(new UIntPtr((ulong)hkRes.ToInt64()));

            return value;
        }
        #endregion
    }
}
