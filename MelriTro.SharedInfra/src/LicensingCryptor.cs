/*
 * Encrypts and decrypts strings with DES, using a key taken from a fixed string in the code and a
 * fixed IV. Encrypt turns UTF-8 text into Base64 ciphertext and Decrypt reverses it, so Decrypt
 * only accepts what Encrypt produced with the same key and IV. Both methods catch every exception
 * and return its message text instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;

namespace MelriTro.SharedInfra
{
    public class LicensingCryptor
    {
        private ILogger<LicensingCryptor> log = null;
        /// <summary>
        /// Reassigned at the start of each Encrypt or Decrypt call before it is used.
        /// </summary>
        byte[] key = new byte[0];

        /// <summary>
        /// DES uses an 8-byte block, so the IV is eight bytes long, and the same IV is used for
        /// every call.
        /// </summary>
        private readonly byte[] _iv = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xab, 0xcd, 0xef };
        public LicensingCryptor(ILoggerFactory loggerFactory)
        {
            log = new Logger<LicensingCryptor>(loggerFactory);

        }
        public byte[] IV
        {
            get { return _iv; }
        }

        public string Decrypt(string stringToDecrypt)
        {
            byte[] inputByteArray = new byte[stringToDecrypt.Length + 1];
            try
            {


                string sEncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";


                // DES takes an 8-byte key; the first eight characters of the string are encoded as
                // UTF-8 to form it.
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));

                DESCryptoServiceProvider des = new DESCryptoServiceProvider();

                // Input that is not Base64 throws a FormatException, which the catch below turns
                // into a returned message.
                inputByteArray = Convert.FromBase64String(stringToDecrypt);

                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                CryptoStream cs = new CryptoStream(ms,
                    des.CreateDecryptor(key, IV),
                    CryptoStreamMode.Write);


                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock processes the final padded block; without it, the output would
                // lack its last bytes.
                cs.FlushFinalBlock();


                Encoding encoding = Encoding.UTF8;
                return encoding.GetString(ms.ToArray());
            }
            catch (Exception e)
            {
                // Any failure yields the exception's message string in place of the plaintext.
                return e.Message;
            }



        }

        public string Encrypt(string stringToEncrypt)
        {
            try
            {
                string sEncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));

                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(stringToEncrypt);

                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                CryptoStream cs = new CryptoStream(ms,
                  des.CreateEncryptor(key, IV),
                  CryptoStreamMode.Write);

                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();

                // The ciphertext is returned as Base64 so it can travel as text and be passed back
                // to Decrypt.
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }

        }


    }
}
