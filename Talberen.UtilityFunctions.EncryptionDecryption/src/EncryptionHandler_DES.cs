/*
 * Decrypts Base64 DES ciphertext, using the first eight characters of the passphrase, as UTF-8, as
 * the key together with a fixed IV array. It is the last step of the AES decryption fallback
 * chain. Any exception, cryptographic or not, ends here with its message returned as the result.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Talberen.UtilityFunctions.EncryptionDecryption
{
    public class EncryptionHandler_DES
    {
        /// <summary>
        /// For decrypting the string (value to be encrypted.) Key should be eight characters long.(standard)
        /// </summary>
        public static string DecryptString_DES(string pstrInputText, string pstrDecryptionString)
        {
            string lstrResult = string.Empty;
            byte[] lbtIV = { 0x50, 0x6c, 0x61, 0x63, 0x65, 0x68, 0x6f, 0x6c, 0x64, 0x65, 0x72, 0x21, 0x21 };
            // pstrInputText.Length is read before the try, so a null input throws to the caller.
            byte[] lbtDatabytearray = new byte[pstrInputText.Length + 1];
            DESCryptoServiceProvider objdescrypto = null;
            MemoryStream objmemstream = null;
            CryptoStream objcryptostream = null;
            try
            {
                // A key shorter than eight characters makes Substring throw
                // ArgumentOutOfRangeException, which is caught and returned as text. Eight ASCII
                // characters give the eight key bytes DES uses.
                byte[] lbtKeyarray = System.Text.Encoding.UTF8.GetBytes(pstrDecryptionString.Substring(0, 8));
                objdescrypto = new DESCryptoServiceProvider();
                lbtDatabytearray = Convert.FromBase64String(pstrInputText);
                objmemstream = new MemoryStream();
                //key and iv can also be the parameters of the function.
                objcryptostream = new CryptoStream(objmemstream, objdescrypto.CreateDecryptor(lbtKeyarray, lbtIV), CryptoStreamMode.Write);
                objcryptostream.Write(lbtDatabytearray, 0, lbtDatabytearray.Length);
                // Unpads the final block; a wrong key or corrupt data generally throws here.
                objcryptostream.FlushFinalBlock();
                Encoding objstrencoding = Encoding.UTF8;
                lstrResult = objstrencoding.GetString(objmemstream.ToArray());
            }
            catch (Exception ex)
            {
                // There is no further fallback, so in the AES chains this message becomes the
                // final returned value.
                lstrResult = ex.Message;
            }
            finally
            {
                objdescrypto = null;
                objmemstream = null;
                objcryptostream = null;
            }
            return lstrResult;
        }
    }
}
