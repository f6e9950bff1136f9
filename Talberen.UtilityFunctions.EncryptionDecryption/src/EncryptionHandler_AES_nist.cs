/*
 * Encrypts and decrypts strings with AES through AesCryptoServiceProvider, using the same salt and
 * the same key-then-IV derivation as the Rijndael class. Both providers default to a 256-bit key,
 * a 128-bit block, CBC and PKCS7, so ciphertext made by either class can be read by the other.
 * Errors come back as the exception message. On a CryptographicException, decryption falls back to
 * the Rijndael class, which can in turn fall back to DES, so one call may try three ciphers in
 * turn.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Talberen.UtilityFunctions.EncryptionDecryption
{
    public class EncryptionHandler_AES_nist
    {
        /// <summary>
        /// For encoding the string provided using AES encryption. Use nist (National Institute of Standards and Technology) if RijndaelManaged is not supported.
        /// </summary>
        public static string EncryptString(string pstrInputText, string encryptKey)
        {
            string lstrResult = string.Empty;
            // Must stay equal to the Rijndael class's salt, or the fallback at the end of
            // DecryptString would derive a different key.
            byte[] lbtSalt = { 0x50, 0x6c, 0x61, 0x63, 0x65, 0x68, 0x6f, 0x6c, 0x64, 0x65, 0x72, 0x21, 0x21 };
            AesCryptoServiceProvider aesKeyHandler = null;
            Rfc2898DeriveBytes KeyData = null;
            MemoryStream objmemstream = null;
            CryptoStream objcryptostream = null;

            try
            {
                aesKeyHandler = new AesCryptoServiceProvider();
                KeyData = new Rfc2898DeriveBytes(encryptKey, lbtSalt);
                // This gives 32 key bytes, then 16 IV bytes, from one stream; reversing these two
                // calls would change both values and break decryption of existing ciphertext.
                byte[] lbtKey = KeyData.GetBytes(aesKeyHandler.KeySize / 8);
                byte[] lbtIV = KeyData.GetBytes(aesKeyHandler.BlockSize / 8);
                byte[] btByteArray = Encoding.UTF8.GetBytes(pstrInputText);
                objmemstream = new MemoryStream();
                objcryptostream = new CryptoStream(objmemstream, aesKeyHandler.CreateEncryptor(lbtKey, lbtIV), CryptoStreamMode.Write);
                objcryptostream.Write(btByteArray, 0, btByteArray.Length);
                // Without this step the last padded block would never reach the memory stream, and
                // the Base64 output would be cut short.
                objcryptostream.FlushFinalBlock();
                lstrResult = Convert.ToBase64String(objmemstream.ToArray());

            }
            catch (Exception ex)
            {
                // A null key or input is caught here, and its message is returned as if it were
                // ciphertext.
                lstrResult = ex.Message;
            }
            finally
            {
                aesKeyHandler = null;
                KeyData = null;
                objcryptostream = null;
                objmemstream = null;

            }
            return lstrResult;
        }

        /// <summary>
        /// For decoding the string provided using AES decryption. Use nist (National Institute of Standards and Technology) if RijndaelManaged is not supported.
        /// </summary>
        public static string DecryptString(string pstrInputText, string decryptKey)
        {
            string lstrResult = string.Empty;
            byte[] lbtSalt = { 0x50, 0x6c, 0x61, 0x63, 0x65, 0x68, 0x6f, 0x6c, 0x64, 0x65, 0x72, 0x21, 0x21 };
            // A null pstrInputText throws NullReferenceException at this point, before the try, so
            // no message string is returned.
            byte[] lbtDatabytearray = new byte[pstrInputText.Length + 1];
            AesCryptoServiceProvider aesKeyHandler = null;
            Rfc2898DeriveBytes objkey = null;
            MemoryStream objmemstream = null;
            CryptoStream objcryptostream = null;
            try
            {
                aesKeyHandler = new AesCryptoServiceProvider();
                objkey = new Rfc2898DeriveBytes(decryptKey, lbtSalt);
                byte[] lbtKey = objkey.GetBytes(aesKeyHandler.KeySize / 8);
                byte[] lbtIV = objkey.GetBytes(aesKeyHandler.BlockSize / 8);
                // A FormatException from bad Base64 goes to the general catch below and does not
                // try the fallback.
                lbtDatabytearray = Convert.FromBase64String(pstrInputText);
                objmemstream = new MemoryStream();
                objcryptostream = new CryptoStream(objmemstream, aesKeyHandler.CreateDecryptor(lbtKey, lbtIV), CryptoStreamMode.Write);
                objcryptostream.Write(lbtDatabytearray, 0, lbtDatabytearray.Length);
                // Padding is validated while flushing; a mismatched key usually surfaces here as a
                // CryptographicException.
                objcryptostream.FlushFinalBlock();
                Encoding objstrencoding = Encoding.UTF8;
                lstrResult = objstrencoding.GetString(objmemstream.ToArray());
            }
            //for decoding using RijndaelManaged. Various class are available for encoding and decoding.
            catch (CryptographicException)
            {
                // The Rijndael method repeats the same AES derivation and then tries DES, so its
                // string, or an error message from further down the chain, is what gets returned.
                lstrResult = EncryptionHandler_AES_RijndaelManaged.DecryptString(pstrInputText, decryptKey);
            }
            catch (Exception ex)
            {
                lstrResult = ex.Message;
            }
            finally
            {
                aesKeyHandler = null;
                objkey = null;
                objcryptostream = null;
                objmemstream = null;
            }
            return lstrResult;
        }
    }
}
