/*
 * Builds a handshake message. Five random numbers pick five words from a fixed word list, and the
 * words joined together become a password. The caller's parameters, with that password stored in
 * RandomWords, are serialized to JSON and AES-encrypted under it. The numbers travel in clear
 * beside the ciphertext as a semicolon-separated series, so whoever holds the same word list can
 * rebuild the password with HandshakeWords and open the message with DecryptString. EncryptString
 * and DecryptString derive key and IV the same way from the password and a shared fixed salt, so
 * the two must stay in step.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MelriTro.SharedInfra.Handshake
{
	public class HandshakeFunc
	{
		/// <summary>
		/// CreateTrustMessage - To create trusted and ecrypted message
		/// </summary>
		/// <param name="handshakeParams">Parameters to be encrypted into the message</param>
		public TrustMessage CreateTrustMessage(HandshakeParams handshakeParams)
		{
			// Create random numbers
			int[] handshakeNumbers = this.HandshakeNumbers();

			// Get random words based on random numbers
			List<string> handshakeWords = HandshakeWords(handshakeNumbers);

			// Convert random words into string
			string encodingKey = string.Join("", handshakeWords.ToArray());

			// Update encoding key
			handshakeParams.RandomWords = encodingKey;

			// The password was already written into handshakeParams.RandomWords, so it is
			// serialized inside the ciphertext and the caller's object is changed as well; numbers
			// 12, 7, 190, 3 and 45 give the series "12;7;190;3;45".
			TrustMessage TrustMessage = new TrustMessage
			{
				HandshakeSeries = string.Join(";", handshakeNumbers),
				ServiceMessage = HandshakeFunc.EncryptString(JsonConvert.SerializeObject(handshakeParams), encodingKey)
			};

			return TrustMessage;
		}



		/// <summary>
		/// HandshakeWords
		/// </summary>
		public static List<string> HandshakeWords(int[] handshakeNumbers)
		{
			// Fixed Base64 text that is decoded and split into the word list the handshake numbers
			// index into; any change to it changes the password derived from a given series.
			const string d = "k0kgZG8gbm90IGZlYXIgY29tcHV0ZXJzLiBJIGZlYXIgbGFjayBvZiB0aGVtLpQNCpcgSXNhYWMgQXNpbW92DQogDQqTQSBjb21wdXRlciBvbmNlIGJlYXQgbWUgYXQgY2hlc3MsIGJ1dCBpdCB3YXMgbm8gbWF0Y2ggZm9yIG1lIGF0IGtpY2sgYm94aW5nLpQNCpcgRW1vIFBoaWxpcHMNCiANCpNDb21wdXRlciBTY2llbmNlIGlzIG5vIG1vcmUgYWJvdXQgY29tcHV0ZXJzIHRoYW4gYXN0cm9ub215IGlzIGFib3V0IHRlbGVzY29wZXMulA0KlyBFZHNnZXIgVy4gRGlqa3N0cmENCiANCpNUaGUgY29tcHV0ZXIgd2FzIGJvcm4gdG8gc29sdmUgcHJvYmxlbXMgdGhhdCBkaWQgbm90IGV4aXN0IGJlZm9yZS6UDQqXIEJpbGwgR2F0ZXMNCiAgICANCpNTb2Z0d2FyZSBpcyBsaWtlIGVudHJvcHk6IEl0IGlzIGRpZmZpY3VsdCB0byBncmFzcCwgd2VpZ2hzIG5vdGhpbmcsIGFuZCBvYmV5cyB0aGUgU2Vjb25kIExhdyBvZiBUaGVybW9keW5hbWljczsgaS5lLiwgaXQgYWx3YXlzIGluY3JlYXNlcy6UDQqXIE5vcm1hbiBBdWd1c3RpbmUNCiAgIA0Kk1NvZnR3YXJlIGlzIGEgZ2FzOyBpdCBleHBhbmRzIHRvIGZpbGwgaXRzIGNvbnRhaW5lci6UDQqXIE5hdGhhbiBNeWhydm9sZCANCiANCpNBbGwgcGFydHMgc2hvdWxkIGdvIHRvZ2V0aGVyIHdpdGhvdXQgZm9yY2luZy4gIFlvdSBtdXN0IHJlbWVtYmVyIHRoYXQgdGhlIHBhcnRzIHlvdSBhcmUgcmVhc3NlbWJsaW5nIHdlcmUgZGlzYXNzZW1ibGVkIGJ5IHlvdS4gIFRoZXJlZm9yZSwgaWYgeW91IGNhbpJ0IGdldCB0aGVtIHRvZ2V0aGVyIGFnYWluLCB0aGVyZSBtdXN0IGJlIGEgcmVhc29uLiAgQnkgYWxsIG1lYW5zLCBkbyBub3QgdXNlIGEgaGFtbWVyLpQNCpcgSUJNIE1hbnVhbCwgMTkyNSANCiANCpNTdGFuZGFyZHMgYXJlIGFsd2F5cyBvdXQgb2YgZGF0ZS4gIFRoYXSScyB3aGF0IG1ha2VzIHRoZW0gc3RhbmRhcmRzLpQNCpcgQWxhbiBCZW5uZXR0DQogICANCpNQaHlzaWNzIGlzIHRoZSB1bml2ZXJzZZJzIG9wZXJhdGluZyBzeXN0ZW0ulA0KlyBTdGV2ZW4gUiBHYXJtYW4NCiAgIA0Kk0l0knMgaGFyZHdhcmUgdGhhdCBtYWtlcyBhIG1hY2hpbmUgZmFzdC4gIEl0knMgc29mdHdhcmUgdGhhdCBtYWtlcyBhIGZhc3QgbWFjaGluZSBzbG93LpQNCpcgQ3JhaWcgQnJ1Y2U=";
			byte[] data = Convert.FromBase64String(d);
			// Encoding.Default depends on the runtime (UTF-8 on .NET Core, the system ANSI code
			// page on .NET Framework), so sender and receiver must decode the same way to get the
			// same words.
			string stack = Encoding.Default.GetString(data);

			// Splitting on single spaces means consecutive spaces yield empty entries that still
			// take up an index, and punctuation stays attached to its word.
			string[] stackitems = stack.Split(' ');
			List<string> handshakeWords = new List<string>();

			// Only the first five numbers are used, in order; each must be a valid index into the
			// split list.
			handshakeWords.Add(stackitems[handshakeNumbers[0]]);
			handshakeWords.Add(stackitems[handshakeNumbers[1]]);
			handshakeWords.Add(stackitems[handshakeNumbers[2]]);
			handshakeWords.Add(stackitems[handshakeNumbers[3]]);
			handshakeWords.Add(stackitems[handshakeNumbers[4]]);
			return handshakeWords;
		}


		/// <summary>
		/// HandshakeNumbers
		/// </summary>
		public int[] HandshakeNumbers()
		{
			// One number per word; a draw is stored only when positive, and the loop repeats until
			// five have been kept.
			int[] numbers = new int[5];
			int index = 0;

			do
			{
				int rand = this.randomNumberGenerator();

				if (rand > 0)
				{
					numbers[index++] = rand;
				}

			} while (index < 5);

			return numbers;
		}

		/// <summary>
		/// randomNumberGenerator
		/// </summary>
		public int randomNumberGenerator()
		{
			int rand = 9;

			using (var rng = new RNGCryptoServiceProvider())
			{
				var bytes = new byte[5];

				rng.GetBytes(bytes);
				// Five bytes are filled, but ToInt32 reads only the first four to form the seed.
				rand = BitConverter.ToInt32(bytes, 0);
			}
			Random r = new Random(rand);
			// A new Random is seeded on each call; Next's upper bound is exclusive, so the result
			// lies from 1 to 193.
			return r.Next(1, 194);
		}

		public int randomNumberGenerator2()
		{
			int rand = 9;
			using (var rng = new RNGCryptoServiceProvider())
			{
				var bytes = new byte[4];

				rng.GetBytes(bytes);
				// Masking with int.MaxValue clears the sign bit so the result is never negative,
				// e.g. bytes forming -5 (0xFFFFFFFB) become 2147483643.
				rand = BitConverter.ToInt32(bytes, 0) & int.MaxValue;
			}
			return rand;
		}

		/// <summary>
		/// AES-encrypts the UTF-8 bytes of pstrInputText with a key and IV derived from
		/// pstrEncrytionString and returns the ciphertext as Base64.
		/// </summary>
		public static string EncryptString(string pstrInputText, string pstrEncrytionString)
		{
			string sEncrypted = string.Empty;

			 // Must match the salt in DecryptString byte for byte, or the derived key and IV
			 // differ and decryption fails.
			 byte[] eSalt = new byte[] {
				   0x50, 0x4c, 0x41, 0x43, 0x45, 0x48,
				   0x4f, 0x4c, 0x44, 0x45, 0x52, 0x30, 0x31
				};

			AesCryptoServiceProvider oAesProvider = null;
			Rfc2898DeriveBytes oKeyGenerator = null;

			MemoryStream oMemoryStream = null;
			CryptoStream oCryptoStream = null;

			try
			{
				oAesProvider = new AesCryptoServiceProvider();
				// This Rfc2898DeriveBytes constructor performs PBKDF2 with HMAC-SHA1 and 1000
				// iterations.
				oKeyGenerator = new Rfc2898DeriveBytes(pstrEncrytionString, eSalt);

				// Key and IV are taken as consecutive output of one generator, 32 then 16 bytes
				// for the provider's default 256-bit key and 128-bit block; DecryptString must
				// draw them in the same order.
				byte[] Key = oKeyGenerator.GetBytes(oAesProvider.KeySize / 8);
				byte[] IV = oKeyGenerator.GetBytes(oAesProvider.BlockSize / 8);

				byte[] toEncryptedArray = Encoding.UTF8.GetBytes(pstrInputText);

				oMemoryStream = new MemoryStream();
				oCryptoStream = new CryptoStream(oMemoryStream, oAesProvider.CreateEncryptor(Key, IV), CryptoStreamMode.Write);
				oCryptoStream.Write(toEncryptedArray, 0, toEncryptedArray.Length);
				// FlushFinalBlock writes the final padded block; without it the ciphertext would
				// be incomplete and fail to decrypt.
				oCryptoStream.FlushFinalBlock();

				sEncrypted = Convert.ToBase64String(oMemoryStream.ToArray());
			}
			catch (Exception ex)
			{
				sEncrypted = ex.Message;
			}
			finally
			{
				oAesProvider = null;
				oKeyGenerator = null;
				oCryptoStream = null;
				oMemoryStream = null;
			}

			return sEncrypted;
		}

		/// <summary>
		/// Reverses EncryptString: derives key and IV the same way, Base64-decodes the input and
		/// decrypts it to UTF-8 text; a wrong password typically surfaces as CryptographicException
		/// from FlushFinalBlock and bad Base64 as FormatException, both rethrown.
		/// </summary>
		public static string DecryptString(string pstrInputText, string pstrDecrytionString)
		{
			string sDecrypted = string.Empty;

			 byte[] dSalt = new byte[] {
					 0x50, 0x4c, 0x41, 0x43, 0x45, 0x48,
					  0x4f, 0x4c, 0x44, 0x45, 0x52, 0x30, 0x31
						};

			byte[] toEncryptArray = new byte[pstrInputText.Length + 1];

			AesCryptoServiceProvider oAesProvider = null;
			Rfc2898DeriveBytes oKeyGenerator = null;

			MemoryStream oMemoryStream = null;
			CryptoStream oCryptoStream = null;

			try
			{
				oAesProvider = new AesCryptoServiceProvider();
				oKeyGenerator = new Rfc2898DeriveBytes(pstrDecrytionString, dSalt);

				byte[] Key = oKeyGenerator.GetBytes(oAesProvider.KeySize / 8);
				byte[] IV = oKeyGenerator.GetBytes(oAesProvider.BlockSize / 8);

				toEncryptArray = Convert.FromBase64String(pstrInputText);

				oMemoryStream = new MemoryStream();
				oCryptoStream = new CryptoStream(oMemoryStream, oAesProvider.CreateDecryptor(Key, IV), CryptoStreamMode.Write);
				oCryptoStream.Write(toEncryptArray, 0, toEncryptArray.Length);
				oCryptoStream.FlushFinalBlock();

				UTF8Encoding oUTF8Encoder = new UTF8Encoding();
				sDecrypted = oUTF8Encoder.GetString(oMemoryStream.ToArray());
			}
			catch (CryptographicException)
			{
				// "Padding is invalid and cannot be removed." is passed on to the caller
				throw;
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				oAesProvider = null;
				oKeyGenerator = null;
				oCryptoStream = null;
				oMemoryStream = null;
			}

			return sDecrypted;
		}
	}

	/// <summary>
	/// HandshakeParams
	/// </summary>
	public class HandshakeParams
	{
		/// <summary>
		/// Serialized as JSON into the encrypted ServiceMessage.
		/// </summary>
		public string ServiceName { get; set; }
		public string MachineName { get; set; }
		public string MachineIP { get; set; }
		public string UTCTicks { get; set; }
		/// <summary>
		/// Overwritten by CreateTrustMessage with the derived password before serialization.
		/// </summary>
		public string RandomWords { get; set; }
	}

	/// <summary>
	/// TrustMessage
	/// </summary>
    public class TrustMessage
    {
        /// <summary>
        /// Base64 AES ciphertext of the serialized HandshakeParams.
        /// </summary>
        public string ServiceMessage { get; set; }
        /// <summary>
        /// The five word indexes joined with ';', needed to rebuild the password.
        /// </summary>
        public string HandshakeSeries { get; set; }
    }

}
