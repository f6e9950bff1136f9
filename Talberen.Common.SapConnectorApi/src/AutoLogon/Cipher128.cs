/*
 * Encrypts and decrypts text one character at a time with a keystream cipher whose output is
 * lowercase letters. Crypt and Decrypt reset the shared fields and load the key codes into
 * malngCle. For each character, Assemble runs Code eight times to produce the keystream value
 * mlngInter, which masks the byte. The plaintext byte is then XORed into all 16 key slots, so
 * later characters depend on earlier ones. All state lives in instance fields, so calls on one
 * instance must not overlap.
 */
using Microsoft.Extensions.Logging;

using Talberen.Common.Logging;

namespace Talberen.Common.SapConnectorApi.AutoLogon
{
	/// <summary>This class is used to handle encryption and decryption functionality of logon details.</summary>
	internal sealed class Cipher128
	{
		#region "Variable declaration"

		/// <summary>
		/// Assemble builds eight 16-bit words here (indices 0 to 7), and Code overwrites the slot
		/// it reads.
		/// </summary>
		private long[] malngX1A0 = new long[10];
		/// <summary>
		/// Holds the key character codes. Indices 0 to 15 are zeroed before loading, so a key
		/// shorter than 16 characters leaves the remaining slots at zero.
		/// </summary>
		private long[] malngCle = new long[18];
		/// <summary>
		/// mlngX1a2 and mlngSi carry over from one Code call to the next and across characters;
		/// only Crypt and Decrypt reset them.
		/// </summary>
		private long mlngX1a2 = 0;
		private long mlngInter = 0;
		private long mlngRes = 0;
		private long mlngAx = 0;
		private long mlngBx = 0;
		private long mlngCx = 0;
		private long mlngDx = 0;
		private long mlngSi = 0;
		private long mlngTmp = 0;
		private long mlngI = 0;
		private byte mBytC = (byte)0;

		#endregion

		#region "Crypt"

		/// <summary>This function encrypt the password.</summary>
		public string Crypt(string pstrInput, string pstrKey)
		{
			TalberenLogger.Instance.LogDebug("Entering, Cipher for v7, Crypt()");

			string lstrCrypt = null;
			int li = 0;
			long llngLong = 0;
			long llngLeft = 0;
			long llngRight = 0;
			long llngLeftCr = 0;
			long llngRightCr = 0;
			long llngRightcr = 0;
			string lstrval = null;

			lstrCrypt = string.Empty;

			mlngX1a2 = 0;
			mlngI = 0;
			mlngSi = 0;
			li = 0;

			for (li = 0; li < 16; li++)
			{
				malngCle[li] = 0;
			}

			lstrval = pstrKey;

			llngLong = lstrval.Length;

			for (li = 0; li < llngLong; li++)
			{
				malngCle[li] = System.Convert.ToInt32(System.Convert.ToChar(lstrval.Substring(li, 1)));
			}

			lstrval = pstrInput;

			llngLong = lstrval.Length;

			for (li = 0; li < llngLong; li++)
			{
				mBytC = System.Convert.ToByte(System.Convert.ToChar(lstrval.Substring(li, 1)));

				Assemble();

				// Both expressions reduce to integer division by 256: 4660 gives 18 and 52, and
				// their XOR, 38, masks the byte.
				llngLeft = System.Convert.ToInt64((mlngInter / 256d * 256d - mlngInter % 256) / 256d);
				llngRight = mlngInter % 256;

				llngLeftCr = 0;

				// The key takes the plaintext byte before masking, and Decrypt matches this with
				// the byte it recovers.
				for (llngLeftCr = 0; llngLeftCr <= 15; llngLeftCr++)
				{
					malngCle[llngLeftCr] = malngCle[llngLeftCr] ^ mBytC;
				}

				mBytC = System.Convert.ToByte(mBytC ^ (llngLeft ^ llngRight));
				// The byte becomes two letters from 'a' to 'p', high nibble first: 60 is 3 and 12,
				// written "dm", so the output is twice the input length.
				llngRightCr = System.Convert.ToInt64((mBytC / 16d * 16d - mBytC % 16) / 16d);
				llngRightcr = mBytC % 16;
				lstrCrypt = lstrCrypt + ((char)(97 + llngRightCr)).ToString() + ((char)(97 + llngRightcr)).ToString();
			}

			TalberenLogger.Instance.LogDebug("Exiting, Cipher for v7, Crypt()");
			return lstrCrypt;
		}

		#endregion

		#region "Decrypt"

		/// <summary>This function decrypt the password.</summary>
		public string Decrypt(string pstrInput, string pstrKey)
		{
			TalberenLogger.Instance.LogDebug("Entering, Cipher for v7, Decrypt()");

			string lstrCrypt = null;
			string lstrval = null;
			int li = 0;
			long llngLong = 0;
			int lint = 0;
			int lintVal = 0;
			long llngLeftCr = 0;
			long llngLeft = 0;
			int llngIterator = 0;

			lstrCrypt = string.Empty;

			mlngSi = 0;
			mlngX1a2 = 0;
			mlngI = 0;
			li = 0;

			for (li = 0; li < 16; li++)
			{
				malngCle[li] = 0;
			}

			lstrval = pstrKey;
			llngLong = lstrval.Length;

			for (li = 0; li < llngLong; li++)
			{
				malngCle[li] = System.Convert.ToInt32(System.Convert.ToChar(lstrval.Substring(li, 1)));
			}

			lstrval = pstrInput;
			llngLong = lstrval.Length;

			// Each pass reads two characters, since li is also advanced inside the loop.
			for (li = 0; li < llngLong; li++)
			{
				lint = System.Convert.ToInt32(System.Convert.ToChar(lstrval.Substring(li, 1)));

				// For "dm", 'd' gives 3 × 16 = 48 and 'm' adds 12, restoring 60.
				if (!(lint - 97 < 0))
				{
					lint = lint - 97;
					if (lint >= 0 & lint <= 15)
					{
						lint = lint * 16;
					}
				}

				if (!(li == llngLong))
				{
					li++;
				}

				lintVal = System.Convert.ToInt32(System.Convert.ToChar(lstrval.Substring(li, 1)));

				if (!(lintVal - 97 < 0))
				{
					lintVal = lintVal - 97;
					if (lintVal >= 0 & lintVal <= 15)
					{
						mBytC = System.Convert.ToByte(lint + lintVal);
					}
				}

                Assemble();

				llngLeft = System.Convert.ToInt64((mlngInter / 256d * 256d - mlngInter % 256) / 256d);
				llngLeftCr = mlngInter % 256;

				mBytC = System.Convert.ToByte(mBytC ^ (llngLeft ^ llngLeftCr));
				llngIterator = 0;
				
				for (llngIterator = 0; llngIterator <= 15; llngIterator++)
				{
					malngCle[llngIterator] = malngCle[llngIterator] ^ mBytC;
				}

                lstrCrypt = lstrCrypt + ((char)mBytC).ToString();
			}

			TalberenLogger.Instance.LogDebug("Exiting, Cipher for v7, Decrypt()");
			return lstrCrypt;
		}

		#endregion

		#region "Assemble"

		/// <summary>This function calls the code function once for each pair of key values.</summary>
		private void Assemble()
		{

			// Each word after the first is the previous word XORed with the next key pair, because
			// * and + bind tighter than ^. Each Code call consumes one word and its result is
			// XORed into mlngInter.
			malngX1A0[0] = (malngCle[0] * 256 + malngCle[1]) % 65536;

			Code();

			mlngInter = mlngRes;
			malngX1A0[1] = malngX1A0[0] ^ malngCle[2] * 256 + malngCle[3];

			Code();

			mlngInter = mlngInter ^ mlngRes;
			malngX1A0[2] = malngX1A0[1] ^ malngCle[4] * 256 + malngCle[5];

			Code();

			mlngInter = mlngInter ^ mlngRes;
			malngX1A0[3] = malngX1A0[2] ^ malngCle[6] * 256 + malngCle[7];

			Code();

			mlngInter = mlngInter ^ mlngRes;
			malngX1A0[4] = malngX1A0[3] ^ malngCle[8] * 256 + malngCle[9];

			Code();

			mlngInter = mlngInter ^ mlngRes;
			malngX1A0[5] = malngX1A0[4] ^ malngCle[10] * 256 + malngCle[11];

			Code();

			mlngInter = mlngInter ^ mlngRes;
			malngX1A0[6] = malngX1A0[5] ^ malngCle[12] * 256 + malngCle[13];

			Code();

			mlngInter = mlngInter ^ mlngRes;
			malngX1A0[7] = malngX1A0[6] ^ malngCle[14] * 256 + malngCle[15];

			Code();

			mlngInter = mlngInter ^ mlngRes;
			mlngI = 0;
		}
		#endregion

		#region "Code"

		/// <summary>This function is perform encryption and decryption based on the global variables.</summary>
		private void Code()
		{
			// With the swaps unwound, a call sets Si to 346·w mod 65536 for word w, X1a2 to ((X1a2
			// + i)·20021 + 346·w + old Si) mod 65536, and the word to w·20021 mod 65536 + 1.
			// mlngRes is then the new word XOR X1a2.
			mlngDx = (mlngX1a2 + mlngI) % 65536;

			mlngAx = malngX1A0[mlngI];
			mlngCx = 346;

			mlngBx = 20021;
			mlngTmp = mlngAx;

			mlngAx = mlngSi;
			mlngSi = mlngTmp;
			mlngTmp = mlngAx;
			mlngAx = mlngDx;
			mlngDx = mlngTmp;

			if (mlngAx != 0)
			{
				mlngAx = mlngAx * mlngBx % 65536;
			}

			mlngTmp = mlngAx;
			mlngAx = mlngCx;
			mlngCx = mlngTmp;

			if (mlngAx != 0)
			{
				mlngAx = mlngAx * mlngSi % 65536;
				mlngCx = (mlngAx + mlngCx) % 65536;
			}

			mlngTmp = mlngAx;
			mlngAx = mlngSi;
			mlngSi = mlngTmp;

			mlngAx = mlngAx * mlngBx % 65536;
			mlngDx = (mlngCx + mlngDx) % 65536;
			mlngAx = mlngAx + 1;
			mlngX1a2 = mlngDx;

			// Assemble reads this updated word when it builds the next one, so each word is
			// chained to the previous Code output.
			malngX1A0[mlngI] = mlngAx;

			mlngRes = mlngAx ^ mlngDx;

			mlngI++;
		}

        #endregion
    }
}
