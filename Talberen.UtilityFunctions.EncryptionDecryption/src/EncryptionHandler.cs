/*
 * Encrypts and decrypts strings with Rijndael, turning text into Base64 ciphertext and back. Both
 * methods derive the key and IV the same way from one fixed passphrase and salt, so DecryptString
 * reads only what EncryptString produced. Any exception is caught and its message is returned in
 * place of the result, so callers always receive a string.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Talberen.UtilityFunctions.EncryptionDecryption
{
    public class EncryptionHandler
    {
        /// <summary>
        /// Passphrase given to Rfc2898DeriveBytes in both methods; changing it leaves earlier
        /// ciphertext undecryptable.
        /// </summary>
        private const String EncryptKey = "ENCRYPTION_KEY_PLACEHOLDER";

        public static String EncryptString(String pstrInputText)
        {
            String rstrResult = string.Empty;
            // Rfc2898DeriveBytes rejects salts shorter than 8 bytes; this one has 13 and must
            // match the salt in DecryptString byte for byte.
            byte[] salt = new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                      0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
            RijndaelManaged myRijndael = null;
            Rfc2898DeriveBytes passwordBytes = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;

            try
            {

                myRijndael = new RijndaelManaged();
                passwordBytes = new Rfc2898DeriveBytes(EncryptKey, salt);
                // With RijndaelManaged defaults of a 256-bit key and a 128-bit block this takes 32
                // bytes. The next call continues the same derived stream for 16 IV bytes, so both
                // methods must make the two calls in this order.
                byte[] key = passwordBytes.GetBytes(myRijndael.KeySize / 8);
                byte[] IV = passwordBytes.GetBytes(myRijndael.BlockSize / 8);
                byte[] plainText = System.Text.Encoding.UTF8.GetBytes(pstrInputText);
                memoryStream = new MemoryStream();
                cryptoStream = new CryptoStream(memoryStream, myRijndael.CreateEncryptor(key, IV), CryptoStreamMode.Write);

                cryptoStream.Write(plainText, 0, plainText.Length);
                // Writes the last block with padding: 5 UTF-8 bytes become 16 cipher bytes and 24
                // Base64 characters, and an empty string still yields one 16-byte block.
                cryptoStream.FlushFinalBlock();

                rstrResult = Convert.ToBase64String(memoryStream.ToArray());
            }
            catch (Exception ex)
            {
                rstrResult = ex.Message;
            }
            finally
            {
                myRijndael = null;
                passwordBytes = null;
                cryptoStream = null;
                memoryStream = null;
            }
            return rstrResult;
        }


        public static String DecryptString(String pstrInputText)
        {
            String rstrResult = string.Empty;
            byte[] salt = new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                      0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
            byte[] cipherText = new byte[pstrInputText.Length + 1];
            RijndaelManaged myRijndael = null;
            Rfc2898DeriveBytes passwordBytes = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;

            try
            {
                myRijndael = new RijndaelManaged();
                passwordBytes = new Rfc2898DeriveBytes(EncryptKey, salt);
                byte[] key = passwordBytes.GetBytes(myRijndael.KeySize / 8);
                byte[] IV = passwordBytes.GetBytes(myRijndael.BlockSize / 8);
                cipherText = Convert.FromBase64String(pstrInputText);
                memoryStream = new MemoryStream();
                cryptoStream = new CryptoStream(memoryStream, myRijndael.CreateDecryptor(key, IV), CryptoStreamMode.Write);

                cryptoStream.Write(cipherText, 0, cipherText.Length);
                // Checks and strips the padding. A wrong key or altered or truncated data throws
                // here, and invalid Base64 throws at FromBase64String; both end as the returned
                // message.
                cryptoStream.FlushFinalBlock();
                Encoding encoding = Encoding.UTF8;
                rstrResult = encoding.GetString(memoryStream.ToArray());
            }
            catch (Exception ex)
            {
                rstrResult = ex.Message;
            }
            finally
            {
                myRijndael = null;
                passwordBytes = null;
                cryptoStream = null;
                memoryStream = null;
            }
            return rstrResult;
        }
    }
}
