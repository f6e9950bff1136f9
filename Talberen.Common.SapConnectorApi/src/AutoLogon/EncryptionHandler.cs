/*
 * Encrypts text with AES under a key and IV that Rfc2898DeriveBytes derives from a passphrase and
 * a fixed ASCII salt, returning Base64, and decrypts such text back to UTF-8. There are two
 * encrypt methods, one over AesCryptoServiceProvider and one over RijndaelManaged. Decryption runs
 * as a fallback chain: DecryptString tries AES, a CryptographicException passes the same input to
 * DecryptString_RijndaelManaged, and that method falls back in turn to DecryptString_DES. Any
 * other failure, or a failure in the DES step, ends the chain with an empty string.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Talberen.Common.Logging;

namespace Talberen.Common.SapConnectorApi.AutoLogon
{
    /// <summary>This class is used to handle encryption and decryption functionality of logon details.</summary>
    internal static class EncryptionHandler
    {
        /// <summary>This method is used to encrypt the string.</summary>
        internal static string EncryptString(string pstrInputText, string pstrEncrytionString)
        {
            TalberenLogger.Instance.LogDebug("Entering, Cipher for AesCryptoServiceProvider, Encrypt()");
            string encrypt = string.Empty;

            // Because the salt is fixed, a given passphrase always derives the same key and IV,
            // and the same input always encrypts to the same Base64 text.
            byte[] salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

            AesCryptoServiceProvider lobjDataEnryptorDescrytor = null;
            Rfc2898DeriveBytes lobjKeyGenerator = null;
            MemoryStream lobjMemoryStream = null;
            CryptoStream lobjCryptoStream = null;

            try
            {
                lobjDataEnryptorDescrytor = new AesCryptoServiceProvider();

                // The key generator is built with its default iteration count. The decrypt methods
                // must derive with the same passphrase, salt and count to get matching bytes.
                lobjKeyGenerator = new Rfc2898DeriveBytes(pstrEncrytionString, salt);

                // Key and IV come from one derived byte stream, key first. With the default
                // 256-bit key and 128-bit block, that is 32 bytes of key followed by 16 bytes of
                // IV. Swapping the two GetBytes calls would change both.
                byte[] key = lobjKeyGenerator.GetBytes(lobjDataEnryptorDescrytor.KeySize / 8);

                byte[] iv = lobjKeyGenerator.GetBytes(lobjDataEnryptorDescrytor.BlockSize / 8);

                byte[] plainText = Encoding.UTF8.GetBytes(pstrInputText);

                lobjMemoryStream = new MemoryStream();

                // Writing through the CryptoStream encrypts into the memory stream, using the
                // provider's default mode and padding.
                lobjCryptoStream = new CryptoStream(lobjMemoryStream, lobjDataEnryptorDescrytor.CreateEncryptor(key, iv), CryptoStreamMode.Write);

                lobjCryptoStream.Write(plainText, 0, plainText.Length);

                // FlushFinalBlock pads and writes the last block; reading the memory stream before
                // it would lose the tail.
                lobjCryptoStream.FlushFinalBlock();

                encrypt = Convert.ToBase64String(lobjMemoryStream.ToArray());
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the exception's message is returned in place of
                // ciphertext, so on error callers receive plain text rather than Base64.
                TalberenLogger.Instance.LogWarning("Error in Cipher for AesCryptoServiceProvider, Encrypt()", ex);
                encrypt = ex.Message;
            }
            finally
            {
                lobjDataEnryptorDescrytor = null;
                lobjKeyGenerator = null;
                lobjCryptoStream = null;
                lobjMemoryStream = null;
            }

            TalberenLogger.Instance.LogDebug("Exiting, Cipher for AesCryptoServiceProvider, Encrypt()");
            return encrypt;
        }

        /// <summary>This method is used to encrypt the string using RijndaelManaged.</summary>
        internal static string EncryptString_RijndaelManaged(string pstrInputText, string pstrEncrytionString)
        {
            TalberenLogger.Instance.LogDebug("Entering, Cipher for v8, Encrypt()");

            string encrypt = string.Empty;
            byte[] salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

            RijndaelManaged lobjDataEnryptorDescrytor = null;
            Rfc2898DeriveBytes lobjKeyGenerator = null;
            MemoryStream lobjMemoryStream = null;
            CryptoStream lobjCryptoStream = null;

            try
            {
                // RijndaelManaged defaults to a 256-bit key and a 128-bit block, so the same
                // derivation yields a key and IV of the same sizes as in EncryptString.
                lobjDataEnryptorDescrytor = new RijndaelManaged();

                lobjKeyGenerator = new Rfc2898DeriveBytes(pstrEncrytionString, salt);

                byte[] key = lobjKeyGenerator.GetBytes(lobjDataEnryptorDescrytor.KeySize / 8);

                byte[] iv = lobjKeyGenerator.GetBytes(lobjDataEnryptorDescrytor.BlockSize / 8);

                byte[] plainText = Encoding.UTF8.GetBytes(pstrInputText);

                lobjMemoryStream = new MemoryStream();

                lobjCryptoStream = new CryptoStream(lobjMemoryStream, lobjDataEnryptorDescrytor.CreateEncryptor(key, iv), CryptoStreamMode.Write);

                lobjCryptoStream.Write(plainText, 0, plainText.Length);

                lobjCryptoStream.FlushFinalBlock();

                encrypt = Convert.ToBase64String(lobjMemoryStream.ToArray());
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogWarning("Error in Cipher for v8, Encrypt()", ex);
                encrypt = ex.Message;
            }
            finally
            {
                lobjDataEnryptorDescrytor = null;
                lobjKeyGenerator = null;
                lobjCryptoStream = null;
                lobjMemoryStream = null;
            }

            TalberenLogger.Instance.LogDebug("Exiting, Cipher for v8, Encrypt()");
            return encrypt;
        }

        /// <summary>This method is used to decrypt the string.</summary>
        internal static string DecryptString(string pstrInputText, string pstrDecrytionString)
        {
            TalberenLogger.Instance.LogDebug("Entering, Cipher for AesCryptoServiceProvider, Decrypt()");

            string decrypt = string.Empty;
            byte[] salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

            // Reading pstrInputText.Length here, outside the try, means a null input throws out of
            // the method instead of returning an empty string.
            byte[] plainText = new byte[pstrInputText.Length + 1];

            AesCryptoServiceProvider lobjDataEnryptorDescrytor = null;
            Rfc2898DeriveBytes lobjKeyGenerator = null;
            MemoryStream lobjMemoryStream = null;
            CryptoStream lobjCryptoStream = null;

            try
            {
                lobjDataEnryptorDescrytor = new AesCryptoServiceProvider();

                lobjKeyGenerator = new Rfc2898DeriveBytes(pstrDecrytionString, salt);

                // The derivation order must match EncryptString exactly, key bytes before IV
                // bytes, or decryption fails.
                byte[] key = lobjKeyGenerator.GetBytes(lobjDataEnryptorDescrytor.KeySize / 8);

                byte[] iv = lobjKeyGenerator.GetBytes(lobjDataEnryptorDescrytor.BlockSize / 8);

                // The preallocated buffer is replaced by the decoded bytes. Malformed Base64
                // raises a FormatException, which the general handler turns into an empty string
                // without trying the fallbacks.
                plainText = Convert.FromBase64String(pstrInputText);

                lobjMemoryStream = new MemoryStream();

                lobjCryptoStream = new CryptoStream(lobjMemoryStream, lobjDataEnryptorDescrytor.CreateDecryptor(key, iv), CryptoStreamMode.Write);

                lobjCryptoStream.Write(plainText, 0, plainText.Length);

                // A wrong passphrase, or data produced by another cipher, typically fails here
                // with a CryptographicException, which the handler below uses to try the next
                // cipher.
                lobjCryptoStream.FlushFinalBlock();

                Encoding utf8 = Encoding.UTF8;
                decrypt = utf8.GetString(lobjMemoryStream.ToArray());

            }
            catch (CryptographicException)
            {
                // Only cryptographic failures move on to the RijndaelManaged attempt, and its
                // result, even an empty string, becomes this method's result.
                decrypt = DecryptString_RijndaelManaged(pstrInputText, pstrDecrytionString);
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogWarning("Error in Cipher for AesCryptoServiceProvider, Decrypt()", ex);
                decrypt = string.Empty;
            }
            finally
            {
                lobjDataEnryptorDescrytor = null;
                lobjKeyGenerator = null;
                lobjCryptoStream = null;
                lobjMemoryStream = null;
            }

            TalberenLogger.Instance.LogDebug("Exiting, Cipher for v8, Decrypt()");
            return decrypt;
        }

        /// <summary>This method is used to decrypt the string using RijndaelManaged.</summary>
        internal static string DecryptString_RijndaelManaged(string pstrInputText, string pstrDecrytionString)
        {
            TalberenLogger.Instance.LogDebug("Entering, Cipher for v8, Decrypt()");

            string decrypt = string.Empty;
            byte[] salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

            byte[] plainText = new byte[pstrInputText.Length + 1];

            RijndaelManaged lobjDataEnryptorDescrytor = null;
            Rfc2898DeriveBytes lobjKeyGenerator = null;
            MemoryStream lobjMemoryStream = null;
            CryptoStream lobjCryptoStream = null;

            try
            {
                lobjDataEnryptorDescrytor = new RijndaelManaged();

                lobjKeyGenerator = new Rfc2898DeriveBytes(pstrDecrytionString, salt);

                byte[] key = lobjKeyGenerator.GetBytes(lobjDataEnryptorDescrytor.KeySize / 8);

                byte[] iv = lobjKeyGenerator.GetBytes(lobjDataEnryptorDescrytor.BlockSize / 8);

                plainText = Convert.FromBase64String(pstrInputText);

                lobjMemoryStream = new MemoryStream();

                lobjCryptoStream = new CryptoStream(lobjMemoryStream, lobjDataEnryptorDescrytor.CreateDecryptor(key, iv), CryptoStreamMode.Write);

                lobjCryptoStream.Write(plainText, 0, plainText.Length);

                lobjCryptoStream.FlushFinalBlock();

                Encoding utf8 = Encoding.UTF8;
                decrypt = utf8.GetString(lobjMemoryStream.ToArray());

            }
            catch (CryptographicException)
            {
                // A second cryptographic failure falls through to DES, the last step in the chain.
                decrypt = DecryptString_DES(pstrInputText, pstrDecrytionString);
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogWarning("Error in Cipher for v8, Decrypt()", ex);
                decrypt = string.Empty;
            }
            finally
            {
                lobjDataEnryptorDescrytor = null;
                lobjKeyGenerator = null;
                lobjCryptoStream = null;
                lobjMemoryStream = null;
            }

            TalberenLogger.Instance.LogDebug("Exiting, Cipher for v8, Decrypt()");
            return decrypt;
        }


        /// <summary>This method is used to decrypt the string using DES.</summary>
        private static string DecryptString_DES(string pstrInputText, string pstrDecryptionString)
        {
            TalberenLogger.Instance.LogDebug("Entering, Cipher for v8, Decrypt DES()");

            string decrypt = string.Empty;
            byte[] salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

            byte[] plainText = new byte[pstrInputText.Length + 1];

            DESCryptoServiceProvider lobjDataEnryptorDescrytor = null;
            MemoryStream lobjMemoryStream = null;
            CryptoStream lobjCryptoStream = null;

            try
            {
                // The DES key is the raw UTF-8 bytes of the first eight passphrase characters,
                // with no derivation. A passphrase shorter than eight characters makes Substring
                // throw, and the handler turns that into an empty string.
                byte[] byKeys = Encoding.UTF8.GetBytes(pstrDecryptionString.Substring(0, 8));

                lobjDataEnryptorDescrytor = new DESCryptoServiceProvider();

                plainText = Convert.FromBase64String(pstrInputText);

                lobjMemoryStream = new MemoryStream();

                // Here the salt bytes serve directly as the IV rather than as input to a key
                // derivation.
                lobjCryptoStream = new CryptoStream(lobjMemoryStream, lobjDataEnryptorDescrytor.CreateDecryptor(byKeys, salt), CryptoStreamMode.Write);

                lobjCryptoStream.Write(plainText, 0, plainText.Length);

                lobjCryptoStream.FlushFinalBlock();

                Encoding utf8 = Encoding.UTF8;
                decrypt = utf8.GetString(lobjMemoryStream.ToArray());

            }
            catch (Exception ex)
            {
                // Any failure in this last step is logged and yields an empty string.
                TalberenLogger.Instance.LogWarning("Error in Cipher for v8, Decrypt DES()", ex);
                decrypt = string.Empty;
            }
            finally
            {
                lobjDataEnryptorDescrytor = null;
                lobjCryptoStream = null;
                lobjMemoryStream = null;
            }

            TalberenLogger.Instance.LogDebug("Exiting, Cipher for v8, Decrypt DES()");
            return decrypt;
        }
    }    
}
