using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace MelriTro.SharedInfra
{
    /// <summary>
    /// Protected configuration values: "!~@/" followed by the Base64 of the value protected with
    /// the machine's data protection (DPAPI, machine scope).
    /// </summary>
    public static class Protect
    {
        private const string Prefix = "!~@/";

        /// <summary>
        /// The plain value of a protected value; empty when it cannot be unprotected on this
        /// machine.
        /// </summary>
        public static SecureString DecryptString(string theProtectedValue)
        {
            SecureString result = new SecureString();
            try
            {
                string data = theProtectedValue.StartsWith(Prefix) ? theProtectedValue.Substring(Prefix.Length) : theProtectedValue;
                byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(data), null, DataProtectionScope.LocalMachine);
                foreach (char c in Encoding.Unicode.GetString(plain))
                {
                    result.AppendChar(c);
                }
            }
            catch (Exception)
            {
                result.Clear();
            }
            result.MakeReadOnly();
            return result;
        }

        public static string ToInsecureString(SecureString theValue)
        {
            IntPtr pointer = Marshal.SecureStringToBSTR(theValue);
            try
            {
                return Marshal.PtrToStringBSTR(pointer);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(pointer);
            }
        }
    }
}
