/*
 * Encrypts strings with AES and decrypts them through a chain of fallbacks. EncryptionHandler_AES
 * is the entry point, and when its decryption raises a CryptographicException it passes the same
 * input and key to EncryptionHandler_AES_RijndaelManaged, which in turn falls back to
 * EncryptionHandler_DES on that exception type. The AES and Rijndael paths derive the key and IV
 * from the key string and a fixed salt with Rfc2898DeriveBytes, and ciphertext travels as Base64.
 * Failures inside the try blocks come back as the exception message in place of the result.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Security;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Encryption
{
    // AES implementation used for current clients
    public class EncryptionHandler_AES
    {
        /// <summary>
        /// A null input or key throws inside the try and is returned as its message, so the caller
        /// always receives a string.
        /// </summary>
        public static string EncryptString(string pstrInputText, string encryptKey)
        {
            string functionReturnValue = string.Empty;
            // This salt must match the one in every DecryptString here, or existing ciphertext can
            // no longer be decrypted by the AES and Rijndael paths.
            byte[] salt = System.Text.Encoding.UTF8.GetBytes("SALT-PLACEHOLDER");
            AesCryptoServiceProvider crypt = null;
            Rfc2898DeriveBytes rfcCrypt = null;
            MemoryStream ms = null;
            CryptoStream cryptstream = null;
            try
            {
                crypt = new AesCryptoServiceProvider();
                rfcCrypt = new Rfc2898DeriveBytes(encryptKey, salt);
                // Key bytes are read before IV bytes from one derivation stream, and DecryptString
                // reads them in the same order; swapping either side changes both values. With the
                // defaults this gives a 32-byte key and a 16-byte IV.
                byte[] key = rfcCrypt.GetBytes(crypt.KeySize / 8);
                byte[] iv = rfcCrypt.GetBytes(crypt.BlockSize / 8);
                byte[] data = System.Text.Encoding.UTF8.GetBytes(pstrInputText);
                ms = new MemoryStream();
                cryptstream = new CryptoStream(ms, crypt.CreateEncryptor(key, iv), CryptoStreamMode.Write);
                cryptstream.Write(data, 0, data.Length);
                // FlushFinalBlock writes the padded last block. For example, a 5-byte input pads
                // to 16 bytes of ciphertext, which becomes 24 Base64 characters.
                cryptstream.FlushFinalBlock();
                functionReturnValue = Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception ex)
            {
                functionReturnValue = ex.Message;
            }
            finally
            {
                crypt = null;
                rfcCrypt = null;
                cryptstream = null;
                ms = null;
            }

            return functionReturnValue;
        }

        /// <summary>
        /// A CryptographicException (a wrong key, corrupt data or bad padding) sends the untouched
        /// input to the Rijndael handler. Other exceptions, such as invalid Base64, return their
        /// message.
        /// </summary>
        public static string DecryptString(string pstrInputText, string decryptKey)
        {
            string functionReturnValue = string.Empty;
            byte[] salt = System.Text.Encoding.UTF8.GetBytes("SALT-PLACEHOLDER");
            // Length is read before the try, so a null input throws to the caller instead of
            // becoming a message.
            byte[] data = new byte[pstrInputText.Length + 1];
            AesCryptoServiceProvider crypt = null;
            Rfc2898DeriveBytes rfcCrypt = null;
            MemoryStream ms = null;
            CryptoStream cryptstream = null;
            try
            {
                crypt = new AesCryptoServiceProvider();
                rfcCrypt = new Rfc2898DeriveBytes(decryptKey, salt);
                byte[] key = rfcCrypt.GetBytes(crypt.KeySize / 8);
                byte[] Iv = rfcCrypt.GetBytes(crypt.BlockSize / 8);
                data = Convert.FromBase64String(pstrInputText);
                ms = new MemoryStream();
                cryptstream = new CryptoStream(ms, crypt.CreateDecryptor(key, Iv), CryptoStreamMode.Write);
                cryptstream.Write(data, 0, data.Length);
                cryptstream.FlushFinalBlock();
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                // The plaintext is decoded as UTF-8, the encoding EncryptString applied.
                functionReturnValue = encoding.GetString(ms.ToArray());
            }
            catch (CryptographicException)
            {
                // calls the older algo
                functionReturnValue = EncryptionHandler_AES_RijndaelManaged.DecryptString(pstrInputText, decryptKey);
            }
            catch (Exception ex)
            {
                functionReturnValue = ex.Message;
            }
            finally
            {
                crypt = null;
                rfcCrypt = null;
                cryptstream = null;
                ms = null;
            }

            return functionReturnValue;
        }
    }

    // AES implementation kept to support backward compatibility
    public class EncryptionHandler_AES_RijndaelManaged
    {
        /// <summary>
        /// This uses the same scheme as the AES handler, with RijndaelManaged. Its default 256-bit
        /// key and 128-bit block give the same 32-byte key and 16-byte IV sizes.
        /// </summary>
        public static string EncryptString(string pstrInputText, string encrptyKey)
        {
            string functionReturnValue = string.Empty;
            byte[] salt = System.Text.Encoding.UTF8.GetBytes("SALT-PLACEHOLDER");
            RijndaelManaged crypt = null;
            Rfc2898DeriveBytes rfcCrypt = null;
            MemoryStream ms = null;
            CryptoStream cryptstream = null;
            try
            {
                crypt = new RijndaelManaged();
                rfcCrypt = new Rfc2898DeriveBytes(encrptyKey, salt);
                byte[] key = rfcCrypt.GetBytes(crypt.KeySize / 8);
                byte[] iv = rfcCrypt.GetBytes(crypt.BlockSize / 8);
                byte[] data = System.Text.Encoding.UTF8.GetBytes(pstrInputText);
                ms = new MemoryStream();
                cryptstream = new CryptoStream(ms, crypt.CreateEncryptor(key, iv), CryptoStreamMode.Write);
                cryptstream.Write(data, 0, data.Length);
                cryptstream.FlushFinalBlock();
                functionReturnValue = Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception ex)
            {
                functionReturnValue = ex.Message;
            }
            finally
            {
                crypt = null;
                rfcCrypt = null;
                cryptstream = null;
                ms = null;
            }

            return functionReturnValue;
        }

        /// <summary>
        /// This is the second link of the decryption chain; a CryptographicException passes the
        /// input on to the DES handler, the last fallback.
        /// </summary>
        public static string DecryptString(string pstrInputText, string decryptKey)
        {
            string functionReturnValue = string.Empty;
            byte[] salt = System.Text.Encoding.UTF8.GetBytes("SALT-PLACEHOLDER");
            byte[] data = new byte[pstrInputText.Length + 1];
            RijndaelManaged crypt = null;
            Rfc2898DeriveBytes rfcCrypt = null;
            MemoryStream ms = null;
            CryptoStream cryptstream = null;
            try
            {
                crypt = new RijndaelManaged();
                rfcCrypt = new Rfc2898DeriveBytes(decryptKey, salt);
                byte[] key = rfcCrypt.GetBytes(crypt.KeySize / 8);
                byte[] Iv = rfcCrypt.GetBytes(crypt.BlockSize / 8);
                data = Convert.FromBase64String(pstrInputText);
                ms = new MemoryStream();
                cryptstream = new CryptoStream(ms, crypt.CreateDecryptor(key, Iv), CryptoStreamMode.Write);
                cryptstream.Write(data, 0, data.Length);
                cryptstream.FlushFinalBlock();
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                functionReturnValue = encoding.GetString(ms.ToArray());
            }
            catch (CryptographicException)
            {
                // calls the DES Algo to offer backward compatibility
                functionReturnValue = EncryptionHandler_DES.DecryptString_DES(pstrInputText, decryptKey);
            }
            catch (Exception ex)
            {
                functionReturnValue = ex.Message;
            }
            finally
            {
                crypt = null;
                rfcCrypt = null;
                cryptstream = null;
                ms = null;
            }

            return functionReturnValue;
        }
    }

    // DES implementation supported for backward compatibility only
    public class EncryptionHandler_DES
    {
        /// <summary>
        /// This is the last fallback and has no derivation: the DES key comes straight from the key
        /// string, and the salt bytes serve as the IV. Since nothing follows it, every failure
        /// inside the try returns the exception message.
        /// </summary>
        public static string DecryptString_DES(string pstrInputText, string pstrDecryptionString)
        {
            string functionReturnValue = string.Empty;
            byte[] salt = System.Text.Encoding.UTF8.GetBytes("SALT-PLACEHOLDER");
            byte[] data = new byte[pstrInputText.Length + 1];
            DESCryptoServiceProvider des = null;
            MemoryStream ms = null;
            CryptoStream cryptstream = null;
            try
            {
                // Substring needs at least 8 characters, and a shorter key returns the exception
                // message. For example, the key "abcdefghij" uses "abcdefgh", which is 8 UTF-8
                // bytes, the DES key size.
                byte[] key = System.Text.Encoding.UTF8.GetBytes(pstrDecryptionString.Substring(0, 8));
                des = new DESCryptoServiceProvider();
                data = Convert.FromBase64String(pstrInputText);
                ms = new MemoryStream();
                cryptstream = new CryptoStream(ms, des.CreateDecryptor(key, salt), CryptoStreamMode.Write);
                cryptstream.Write(data, 0, data.Length);
                cryptstream.FlushFinalBlock();
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                functionReturnValue = encoding.GetString(ms.ToArray());
            }
            catch (Exception ex)
            {
                functionReturnValue = ex.Message;
            }
            finally
            {
                des = null;
                ms = null;
                cryptstream = null;
            }

            return functionReturnValue;
        }
    }
}
