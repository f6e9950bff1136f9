/*
 * Turns strings into Base64 TripleDES ciphertext and back for DBConnection. Both methods derive
 * the key from the same literal and use the same ECB mode and PKCS7 padding, so Decrypt reverses
 * Encrypt only when both receive the same useHashing value. With hashing, the key is the 16-byte
 * MD5 digest of the literal's UTF-8 bytes, which TripleDES accepts as a two-part key. Without
 * hashing, the raw UTF-8 bytes become the key, and assigning Key throws unless they are 16 or 24
 * bytes long.
 */
using System;
using System.Security.Cryptography;
using System.Configuration;

namespace Talberen.ralneDor.SQL
{
    internal sealed class EncryptEngine
    {
        internal static string Encrypt(string toEncrypt, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);
            System.Configuration.AppSettingsReader settingsReader = new AppSettingsReader();

            string key = "<ENCRYPTION_KEY_PLACEHOLDER>";

            if (useHashing == true)
            {
                MD5CryptoServiceProvider hashMD5 = new MD5CryptoServiceProvider();
                keyArray = hashMD5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                hashMD5.Clear();
            }
            else
                keyArray = System.Text.Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider triDES = new TripleDESCryptoServiceProvider();
            triDES.Key = keyArray;
            triDES.Mode = CipherMode.ECB;
            triDES.Padding = PaddingMode.PKCS7;

            ICryptoTransform triDESEncrpytor = triDES.CreateEncryptor();
            // PKCS7 always pads to a multiple of 8 bytes, adding a full block when the length is
            // already a multiple, so 10 input bytes give 16 output bytes and 24 Base64 characters,
            // and 8 input bytes also give 16.
            byte[] resultArray = triDESEncrpytor.TransformFinalBlock(toEncryptArray, 0,
            toEncryptArray.Length);

            triDES.Clear();

            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        internal static string Decrypt(string cipherString, bool useHashing)
        {
            byte[] keyArray;
            // Input that is not valid Base64 throws FormatException here, before any decryption is
            // attempted.
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);
            System.Configuration.AppSettingsReader settingsReader = new AppSettingsReader();

            string key = "<ENCRYPTION_KEY_PLACEHOLDER>";

            if (useHashing == true)
            {
                MD5CryptoServiceProvider hashMD5 = new MD5CryptoServiceProvider();
                keyArray = hashMD5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
                hashMD5.Clear();
            }
            else
                keyArray = System.Text.Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider triDES = new TripleDESCryptoServiceProvider();
            triDES.Key = keyArray;

            triDES.Mode = CipherMode.ECB;
            triDES.Padding = PaddingMode.PKCS7;

            ICryptoTransform transformDecrypt = triDES.CreateDecryptor();
            // With a different key or altered ciphertext, the padding check at the end usually
            // fails and throws CryptographicException, rather than returning garbled text.
            byte[] resultArray = transformDecrypt.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            triDES.Clear();
            return System.Text.Encoding.UTF8.GetString(resultArray);
        }
    }
}
