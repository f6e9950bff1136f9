using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace MelriTro.SharedInfra
{
    /// <summary>
    /// Protected configuration values: "!~@/" followed by the Base64 of the value protected with
    /// the data protection API of the account the server runs under.
    /// </summary>
    public static class Protect
    {
        private const string ProtectedPrefix = "!~@/";

        /// <summary>
        /// Unprotects a stored value (with or without its prefix); null stays null.
        /// </summary>
        public static SecureString DecryptString(string encryptedData)
        {
            if (encryptedData == null)
                return null;
            if (encryptedData.StartsWith(ProtectedPrefix))
                encryptedData = encryptedData.Substring(ProtectedPrefix.Length);
            byte[] decrypted = ProtectedData.Unprotect(Convert.FromBase64String(encryptedData), null, DataProtectionScope.CurrentUser);
            SecureString secure = new SecureString();
            foreach (char c in Encoding.Unicode.GetString(decrypted))
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// The plain text of a secure string; null stays null.
        /// </summary>
        public static string ToInsecureString(SecureString input)
        {
            if (input == null)
                return null;
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            try
            {
                return Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(ptr);
            }
        }
    }
}
