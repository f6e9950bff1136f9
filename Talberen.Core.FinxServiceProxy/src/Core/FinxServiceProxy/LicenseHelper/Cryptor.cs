/*
 * Encrypts and decrypts strings with DES. Encrypt turns text into UTF-8 bytes, passes them through
 * a DES encryptor into a memory stream and returns the ciphertext as Base64. Decrypt reverses
 * those steps, from Base64 through a DES decryptor back to UTF-8 text. Both build the key from the
 * first eight characters of the same key string and use the fixed IV from the IV property, so
 * Decrypt recovers what Encrypt produced. The static key field is overwritten on every call.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
	public static class Cryptor
	{
		/// <summary>
		/// Eight bytes, which is the DES block size and the IV length that CreateEncryptor and
		/// CreateDecryptor need.
		/// </summary>
		private static readonly byte[] _iv = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
		private static byte[] key = new byte[0];

		/// <summary>
		/// IV Used in encrypt/decrypt process
		/// </summary>
		public static byte[] IV
		{
			get
			{
				return _iv;
			}
		}


        /// <summary>
        /// Decrypt a string.
        /// </summary>
        /// <param name="stringToDecrypt">String to decrypt.</param>
        /// <returns>Decrypted String</returns>
        private static string Decrypt(string stringToDecrypt)
        {
            byte[] inputByteArray = new byte[stringToDecrypt.Length + 1];
            try
            {
                string sEncryptionKey = @"<ENCRYPTION_KEY>";
                // Substring throws ArgumentOutOfRangeException if the key string is shorter than
                // eight characters.
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                // Input that is not valid Base64 throws FormatException here.
                inputByteArray = Convert.FromBase64String(stringToDecrypt);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // Processes the last block and removes the padding; without this call the final
                // block would never reach ms.
                cs.FlushFinalBlock();
                Encoding encoding = Encoding.UTF8;
                return encoding.GetString(ms.ToArray());
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Encrypt a string.
        /// </summary>
        /// <param name="stringToEncrypt">String to be encrypted</param>
        /// <returns>encrypted string</returns>
        public static string Encrypt(string stringToEncrypt)
        {
            try
            {
                string sEncryptionKey = @"<ENCRYPTION_KEY>";
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(stringToEncrypt);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                // With DES's default PKCS7 padding, a 5-byte input pads to one 8-byte block and
                // becomes 12 Base64 characters; an empty string also yields one full padding
                // block.
                return Convert.ToBase64String(ms.ToArray());
            }
            catch
            {
                throw;
            }
        }
    }
}
