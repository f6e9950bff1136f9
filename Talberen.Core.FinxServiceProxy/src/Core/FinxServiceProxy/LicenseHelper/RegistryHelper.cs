/*
 * Reads and writes the default value of subkeys under HKEY_CURRENT_USER, and encrypts or decrypts
 * strings with a fixed key through EncryptionHandler_AES_nist. The registry view is chosen to
 * match the bitness of the operating system. FinxLicenseHelper encrypts the joined product-family
 * list and writes it with Write; GetRegistryValue and Decrypt read such values back. Only
 * NullReferenceException is caught in the registry methods, so other registry errors reach the
 * caller.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using Talberen.Common.Logging;
using Talberen.UtilityFunctions.EncryptionDecryption;

namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    /// <summary>
    /// Helper class to perform I/O opertion over registry entry
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// Read registry value by key
        /// </summary>
        /// <param name="keyName">registry key</param>
        /// <returns>return value of the key</returns>
        internal static string GetRegistryValue(string keyName)
        {
            string strValue = string.Empty;
            RegistryKey regKey = null;
            // The 64-bit view is chosen on a 64-bit OS whatever the bitness of the process.
            if (Environment.Is64BitOperatingSystem)
            {
                regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            }
            else
            {
                regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            }
            
            try
            {
                TalberenLogger.Instance.LogDebug("Reading Rkey:Start");
                // A missing subkey gives null, and a missing default value gives null too; either
                // way the next line throws NullReferenceException, which makes the method return
                // null.
                regKey = regKey.OpenSubKey(keyName);
                strValue = regKey.GetValue("").ToString();
                TalberenLogger.Instance.LogDebug("Reading Rkey:End");
            }
            catch (NullReferenceException)
            {
                // Callers must treat null as not found, distinct from an empty stored value.
                TalberenLogger.Instance.LogDebug("Reading Rkey:Failed");
                return null;
            }
            return strValue;
        }
        /// <summary>
        /// Write to registry against key
        /// </summary>
        /// <param name="keyName">Registry key</param>
        /// <param name="value">Value to put</param>
        /// <returns>True/False</returns>        
        internal static bool Write(string keyName, string value)
        {
            string strValue = string.Empty;
            RegistryKey regKey = null;
            if (Environment.Is64BitOperatingSystem)
            {
                regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            }
            else
            {
                regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            }
            try
            {
                TalberenLogger.Instance.LogDebug("Writing to Rkey:Start");
                // The key name is created relative to HKEY_CURRENT_USER, including any path parts,
                // and an existing subkey is opened.
                regKey = regKey.CreateSubKey(keyName);
                regKey.SetValue("", value);
                TalberenLogger.Instance.LogDebug("Writing to Rkey:End");
                return true;
            }
            catch (NullReferenceException ex)
            {
                // Only a NullReferenceException gives false; other exceptions such as access
                // denied propagate.
                TalberenLogger.Instance.LogDebug("Writing to Rkey:Failed " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Shared by Encrypt and Decrypt, so text from Encrypt can be read back only by Decrypt
        /// with this same constant.
        /// </summary>
        private const string encryptDecryptKey = "<encryption-key>";
        /// <summary>
        /// Encrypt the message
        /// </summary>
        /// <param name="message">String to be encrypted</param>
        /// <returns>Encrypted message</returns>
        internal static string Encrypt(string message)
        {
            TalberenLogger.Instance.LogDebug("Encrypting the message.");
            // Null and empty input both return an empty string without encrypting.
            if (!string.IsNullOrEmpty(message))
            {
                return EncryptionHandler_AES_nist.EncryptString(message, encryptDecryptKey);
            }
            else
            {
                TalberenLogger.Instance.LogDebug("Message to be encrypted is Null or Empty");
                return string.Empty;
            }
        }
        /// <summary>
        /// Decrypt the message
        /// </summary>
        /// <param name="message">Message to be decrypted</param>
        /// <returns>Decrypted string</returns>
        internal static string Decrypt(string message)
        {
            TalberenLogger.Instance.LogDebug("Decrypting message.");
            // Null and empty input both return an empty string; any other text must have come from
            // Encrypt with the same key.
            if (!string.IsNullOrEmpty(message))
            {
                return EncryptionHandler_AES_nist.DecryptString(message, encryptDecryptKey);
            }
            else
            {
                TalberenLogger.Instance.LogDebug("Message to be decrypted is Null or Empty");
                return string.Empty;
            }
        }
    }
}
