/*
 * Encrypts and decrypts strings with DES, using a key built from a fixed string and a fixed
 * eight-byte IV, and carries the ciphertext as Base64 text. Encrypt and Decrypt each rebuild the
 * key before use and push the bytes through a CryptoStream into memory. A round trip works because
 * both methods derive the same key and use the same IV. Failures are logged, and the exception
 * message is returned as the result.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Security.Cryptography;
using System.IO;
using Talberen.ralneDor.Logging;
namespace Talberen.ralneDor.ApplicationPages.Common
{
    public class Cryptor
    {
        public byte[] IV
        {
            get { return _iv; }
        }
        public string Decrypt(string stringToDecrypt)
        {
            byte[] inputByteArray = new byte[stringToDecrypt.Length + 1];
            try
            {
                string sEncryptionKey = "<ENCRYPTION_KEY>";

                // DES takes an eight-byte key, so only the first eight characters of the key
                // string are UTF-8 encoded and stored in the shared key field.
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));

                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(stringToDecrypt);
                MemoryStream ms = new MemoryStream();
                var cryptoStream = new CryptoStream(ms, des.CreateDecryptor(key, IV),
                System.Security.Cryptography.CryptoStreamMode.Write);
                cryptoStream.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock processes the last block and strips its padding; without it the
                // final bytes would never reach the memory stream.
                cryptoStream.FlushFinalBlock();
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                return encoding.GetString(ms.ToArray());
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                // Bad input is returned as the exception text instead of being thrown, for example
                // text that is not Base64 or whose decoded length is not a multiple of the
                // eight-byte block.
                return ex.Message;
            }
        }
        public string Encrypt(string stringToEncrypt)
        {
            try
            {
                string sEncryptionKey = "<ENCRYPTION_KEY>";
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(stringToEncrypt);
                MemoryStream ms = new MemoryStream();
                var cryptoStream = new CryptoStream(ms, des.CreateEncryptor(key, IV),
                System.Security.Cryptography.CryptoStreamMode.Write);
                cryptoStream.Write(inputByteArray, 0, inputByteArray.Length);
                cryptoStream.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                return ex.Message;
            }
        }
        private byte[] key = { };
        private byte[] _iv = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xab, 0xcd, 0xef };
    }
}
