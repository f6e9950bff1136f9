/*
 * Turns strings into Base64 ciphertext and back with two schemes: a DES pair that uses a built-in
 * key and a fixed IV, and an AES-CBC pair whose key and IV the caller supplies. The DES methods
 * catch failures that occur inside their try blocks, log them and report them through their
 * result, while the AES methods throw on bad arguments and let cipher errors propagate. Text is
 * UTF-8 for DES and UTF-16 for AES, so each ciphertext must be decrypted by the matching method of
 * the same scheme. The two Convert helpers build fixed-length byte arrays from a string, sized for
 * an AES-256 key and a 16-byte block.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using Talberen.Core.ClientData.Resources;
using Talberen.Common.Logging;

namespace Talberen.Core.ClientUtility
{
    public static class EncryptionHandler
    {
        /// <summary>
        /// Only the first 8 characters of this string are used, as the DES key for all three DES
        /// methods; changing them makes ciphertext produced earlier unreadable.
        /// </summary>
        private const string EncryptKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// method to encrypt the text
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static string EncryptString(string strText)
        {
            byte[] byKey = { };
            // The IV is the same constant in every DES method; encryption and decryption only
            // round-trip while both sides keep it identical.
            byte[] IV = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c };
            try
            {
                // Substring(0, 8) throws if the constant is shorter than 8 characters, and that
                // throw lands in the catch below.
                byKey = System.Text.Encoding.UTF8.GetBytes(EncryptKey.Substring(0, 8));
                byte[] inputByteArray = Encoding.UTF8.GetBytes(strText);
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream();
                // Writing through the CryptoStream into the MemoryStream is what encrypts; ms
                // collects the ciphertext.
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(byKey, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the padded last block; without it ms would lack the final
                // bytes and ToArray would return short ciphertext.
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in encrypting string :", ex);
                // On failure the caller gets the exception's message text in place of ciphertext,
                // and the error itself is only recorded in the log.
                return ex.Message;
            }
        }

        /// <summary>
        /// method to decrypt the text
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static string DecryptString(string strText)
        {
            byte[] byKey = { };
            byte[] IV = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c };
            // This runs before the try, so a null strText throws NullReferenceException to the
            // caller without being logged; the array is replaced by the decoded bytes below.
            byte[] inputByteArray = new byte[strText.Length + 1];
            try
            {
                byKey = System.Text.Encoding.UTF8.GetBytes(EncryptKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                // Input must be Base64 as produced by EncryptString; anything else throws
                // FormatException, which the catch turns into a returned message.
                inputByteArray = Convert.FromBase64String(strText);
                MemoryStream ms = new MemoryStream();
                // Decryption also writes through the stream; the decryptor strips padding at
                // FlushFinalBlock and throws CryptographicException when the key, IV or data don't
                // match.
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(byKey, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                // Bytes are decoded as UTF-8, matching the encoding EncryptString used.
                return encoding.GetString(ms.ToArray());
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in decrypting string :", ex);
                // As in EncryptString, the message of any caught error is returned in place of the
                // plaintext.
                return ex.Message;
            }
        }

        /// <summary>
        /// method to decrypt the text
        /// </summary>
        /// <param name="strText"></param>
        /// <param name="decryptedString"></param>
        /// <returns></returns>
        public static bool DecryptString(string strText, out string decryptedString)
        {
            byte[] byKey = { };
            byte[] IV = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c };
            // Same decryption as the single-argument overload, but success is reported through the
            // return value: true with the plaintext, or false with an empty string once the error
            // is logged. A null strText still throws here, before the try.
            byte[] inputByteArray = new byte[strText.Length + 1];
            try
            {
                byKey = System.Text.Encoding.UTF8.GetBytes(EncryptKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(byKey, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                decryptedString = encoding.GetString(ms.ToArray());
                return (true);
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in decrypting string :", ex);
                // An out parameter must be assigned on every path, so the failure path sets it to
                // empty.
                decryptedString = string.Empty;
                return (false);
            }
        }

        /// <summary>
        /// method to encrypt the text
        /// </summary>
        /// <param name="plainText"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static string EncryptStringToBytes_Aes(string plainText, byte[] key, byte[] iv)
        {
            // Check arguments
            if (plainText == null || plainText.Length <= 0)
            {
                // An empty string is rejected the same way as null, both with
                // ArgumentNullException and a localized message.
                throw new ArgumentNullException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_PlainText"));
            }
            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_Key"));
            }
            if (iv == null || iv.Length == 0)
            {
                throw new ArgumentNullException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_Key"));
            }


            // Create an AesCryptoServiceProvider object
            // with the specified key and IV.
            using (AesCryptoServiceProvider aesEncryption = new AesCryptoServiceProvider())
            {
                // KeySize is set first, but assigning Key next resizes the algorithm to
                // key.Length, so the key must be 16, 24 or 32 bytes or that assignment throws.
                aesEncryption.KeySize = 256;
                aesEncryption.BlockSize = 128;
                aesEncryption.Key = key;
                // With the 128-bit block set above, the IV must be exactly 16 bytes.
                aesEncryption.IV = iv;
                aesEncryption.Mode = CipherMode.CBC;
                aesEncryption.Padding = PaddingMode.PKCS7;

                // Create a encoding instance of the string to be encrypted.
                byte[] arrInput = System.Text.Encoding.Unicode.GetBytes(plainText);

                // Create an encryptor to perform the stream transform.
                using (ICryptoTransform encryptor = aesEncryption.CreateEncryptor(aesEncryption.Key, aesEncryption.IV))
                {
                    // Example: "ab" is 4 bytes in UTF-16, PKCS7 pads it to one 16-byte block, and
                    // the 16 ciphertext bytes become a 24-character Base64 string.
                    byte[] encrypted = encryptor.TransformFinalBlock(arrInput, 0, arrInput.Length);

                    // Return the encrypted bytes as a base64 string.
                    return Convert.ToBase64String(encrypted);
                }
            }
        }

        /// <summary>
        /// method to decrypt the text
        /// </summary>
        /// <param name="cipherText"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] key, byte[] iv)
        {
            // Check arguments
            if (cipherText == null || cipherText.Length == 0)
            {
                // This takes raw bytes, so a Base64 string from EncryptStringToBytes_Aes must be
                // decoded with Convert.FromBase64String before calling.
                throw new ArgumentNullException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_CipherText"));
            }
            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_Key"));
            }
            if (iv == null || iv.Length == 0)
            {
                throw new ArgumentNullException("IV");
            }


            using (AesCryptoServiceProvider aesDecryption = new AesCryptoServiceProvider())
            {
                aesDecryption.KeySize = 256;
                aesDecryption.BlockSize = 128;
                // Key, IV, CBC mode and PKCS7 padding must equal those used to encrypt; a wrong
                // key or IV makes padding removal in TransformFinalBlock throw
                // CryptographicException or yields garbled text.
                aesDecryption.Key = key;
                aesDecryption.IV = iv;
                aesDecryption.Padding = PaddingMode.PKCS7;
                aesDecryption.Mode = CipherMode.CBC;

                // Create a decryptor to perform the stream transform.
                using (ICryptoTransform decryptor = aesDecryption.CreateDecryptor(aesDecryption.Key, aesDecryption.IV))
                {
                    byte[] plain = decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length);
                    // Decodes as UTF-16, matching the Encoding.Unicode used on the encrypt side.
                    return Encoding.Unicode.GetString(plain);
                }
            }
        }

        /// <summary>
        /// method to convert the input string to a 32 byte key
        /// </summary>
        /// <param name="stringKey"></param>
        /// <returns></returns>
        public static byte[] ConvertStringTo32ByteKey(string stringKey)
        {
            // Each character is copied as one byte and unused slots stay zero, so "abc" gives 61
            // 62 63 followed by 29 zero bytes. Input longer than 32 characters throws
            // IndexOutOfRangeException, a character above U+00FF throws OverflowException from
            // Convert.ToByte, and null throws NullReferenceException.
            byte[] passwordKey = new byte[32];
            for (int i = 0; i < stringKey.Length; i++)
            {
                passwordKey[i] = Convert.ToByte(stringKey[i]);
            }
            return passwordKey;

        }

        /// <summary>
        /// method to convert the input string to a 16 byte key
        /// </summary>
        /// <param name="stringKey"></param>
        /// <returns></returns>
        public static byte[] ConvertStringTo16ByteKey(string stringKey)
        {
            // Same copy as the 32-byte version with 16 slots, the size of the AES IV used above;
            // input longer than 16 characters throws IndexOutOfRangeException.
            byte[] passwordKey = new byte[16];
            for (int i = 0; i < stringKey.Length; i++)
            {
                passwordKey[i] = Convert.ToByte(stringKey[i]);
            }
            return passwordKey;

        }
    }
}
