/*
 * Encrypts and decrypts strings with a password. EncryptString derives a key and IV from the
 * password with Rfc2898DeriveBytes, encrypts UTF-8 text with RijndaelManaged and returns Base64.
 * DecryptString repeats the same derivation. When that fails with a CryptographicException, it
 * retries with DecryptString_DES, which uses the password's first eight characters as a DES key.
 * Errors inside the try blocks are not thrown: encryption returns the exception message and
 * decryption returns an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ALFManagement
{
    /// <summary>
    /// Encrypt Decrypt methods added for ti-427: 09-Nov-2015
    /// </summary>
    internal static class EncryptionHandler
    {
        /// <summary>
        /// Method to encrypt string.
        /// </summary>
        /// <param name="pstrInputText">Value to be encrypted</param>
        /// <param name="pstrEncrytionString">Value to encrypt with</param>
        /// <returns>Encrypted Value</returns>
        public static string EncryptString(string pstrInputText, string pstrEncrytionString)
        {
            Logger.Debug("Entering...");
            string outputString = string.Empty;
            // Used only as the salt for key derivation here. DecryptString must pass identical
            // bytes or it derives a different key.
            byte[] vectorIV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            RijndaelManaged rijndael = null;
            Rfc2898DeriveBytes passwordDeriveBytes = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            try
            {
                rijndael = new RijndaelManaged();
                // The key is drawn first and the IV next from the same derived stream, so swapping
                // these calls changes both values. With RijndaelManaged's default 256-bit key and
                // 128-bit block, the key takes 32 bytes and the IV the following 16.
                passwordDeriveBytes = new Rfc2898DeriveBytes(pstrEncrytionString, vectorIV);
                byte[] key = passwordDeriveBytes.GetBytes(rijndael.KeySize / 8);
                byte[] iv = passwordDeriveBytes.GetBytes(rijndael.BlockSize / 8);
                byte[] data = Encoding.UTF8.GetBytes(pstrInputText);
                memoryStream = new MemoryStream();
                cryptoStream = new CryptoStream(memoryStream, rijndael.CreateEncryptor(key, iv), CryptoStreamMode.Write);
                cryptoStream.Write(data, 0, data.Length);
                // Writes the final padded block. Without this call the tail of the data would be
                // missing from memoryStream.
                cryptoStream.FlushFinalBlock();
                outputString = Convert.ToBase64String(memoryStream.ToArray());
            }
            catch (Exception exp)
            {
                Logger.Error("Error occured: ", exp);
                // On failure the message text is returned in place of Base64, so callers receive a
                // string either way.
                outputString = exp.Message;
            }
            finally
            {
                rijndael = null;
                passwordDeriveBytes = null;
                cryptoStream = null;
                memoryStream = null;
            }
            Logger.Debug("Exiting...");
            return outputString;
        }
        #region Changes made: TI-427 Sso incorret password

        /// <summary>
        /// Method to decrypt string.
        /// </summary>
        /// <param name="pstrInputText">Value to be decrypted</param>
        /// <param name="pstrDecrytionString">Value to decrypt with</param>
        /// <returns>Decrypted Value</returns>
        public static string DecryptString(string pstrInputText, string pstrDecrytionString)
        {
            Logger.Debug("Entering...");
            string outputString = string.Empty;
            byte[] vectorIV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] cipheredData = new byte[pstrInputText.Length + 1];
            RijndaelManaged rijndael = null;
            Rfc2898DeriveBytes passwordDeriveBytes = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            try
            {
                rijndael = new RijndaelManaged();
                // Same salt, password and draw order as EncryptString, so the same key and IV are
                // reproduced.
                passwordDeriveBytes = new Rfc2898DeriveBytes(pstrDecrytionString, vectorIV);
                byte[] key = passwordDeriveBytes.GetBytes(rijndael.KeySize / 8);
                byte[] iv = passwordDeriveBytes.GetBytes(rijndael.BlockSize / 8);
                // Malformed Base64 throws a FormatException, which the general handler below
                // catches. That path returns an empty string without trying DES.
                cipheredData = Convert.FromBase64String(pstrInputText);
                memoryStream = new MemoryStream();
                cryptoStream = new CryptoStream(memoryStream, rijndael.CreateDecryptor(key, iv), CryptoStreamMode.Write);
                cryptoStream.Write(cipheredData, 0, cipheredData.Length);
                // A wrong key or format usually fails here as a padding CryptographicException,
                // which leads to the DES retry.
                cryptoStream.FlushFinalBlock();
                Encoding encoding = Encoding.UTF8;
                outputString = encoding.GetString(memoryStream.ToArray());
                Logger.Debug("Exiting...");
            }
            catch (CryptographicException)
            {
                // Check for old current user only encryption.
                outputString = DecryptString_DES(pstrInputText, pstrDecrytionString);
            }
            catch (Exception exp)
            {
                Logger.Error("Error occured: ", exp);
                // Any other failure yields an empty string, which callers must treat as unreadable
                // input.
                outputString = string.Empty;
            }
            finally
            {
                rijndael = null;
                passwordDeriveBytes = null;
                cryptoStream = null;
                memoryStream = null;
            }
            return outputString;
        }

        /// <summary>
        /// This method is used to decrypt old alfs.
        /// </summary>
        /// <param name="pstrInputText">encypted text</param>
        /// <param name="pstrDecryptionString">decryption key</param>
        /// <returns>decrypted value</returns>
        private static string DecryptString_DES(string pstrInputText, string pstrDecryptionString)
        {
            Logger.Debug("Entering...");
            string outputString = string.Empty;
            byte[] vectorIV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] cipheredData = new byte[pstrInputText.Length + 1];
            DESCryptoServiceProvider dataEncryptionStandard = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            try
            {
                // A DES key is eight bytes. A password shorter than eight characters makes
                // Substring throw, and multi-byte characters make the key too long; both errors
                // are caught and return an empty string.
                byte[] key = Encoding.UTF8.GetBytes(pstrDecryptionString.Substring(0, 8));
                dataEncryptionStandard = new DESCryptoServiceProvider();
                cipheredData = Convert.FromBase64String(pstrInputText);
                memoryStream = new MemoryStream();
                // The same byte array serves here as the DES IV, unlike the Rijndael path, which
                // uses it only as a salt.
                cryptoStream = new CryptoStream(memoryStream, dataEncryptionStandard.CreateDecryptor(key, vectorIV), CryptoStreamMode.Write);
                cryptoStream.Write(cipheredData, 0, cipheredData.Length);
                cryptoStream.FlushFinalBlock();
                Encoding encoding = Encoding.UTF8;
                outputString = encoding.GetString(memoryStream.ToArray());
            }
            catch (Exception exp)
            {
                // Failure of this fallback is logged and collapses to an empty string, matching
                // DecryptString's own error result.
                Logger.Error("Error occured: ", exp);
                outputString = string.Empty;
            }
            finally
            {
                dataEncryptionStandard = null;
                memoryStream = null;
                cryptoStream = null;
            }
            Logger.Debug("Exiting...");
            return outputString;
        }
        #endregion
    }
}
