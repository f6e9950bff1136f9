/*
 * Builds and reads back an encrypted, delimited logon record. GetConnectionString wraps
 * GetEncryptedSaveStringV8, which reads the first row of a connection table and joins its fields
 * with "<>" in a fixed positional order chosen by LogonType. It then appends URL, mode and SNC
 * fields and encrypts the text through EncryptionHandler. GetLogonFieldsFromALFString passes the
 * record to PopulateObject, which decrypts it with the same key constant, splits it on "<>" and
 * fills a new row by position. Writer and reader must keep the same field order. Cipher128 is a
 * separate character cipher whose methods reset shared instance fields on entry.
 */
using System;
using System.Data;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ALFManagement
{
    /// <summary>
    /// Enumerator added to add support for the following logon methods
    /// 1. App Server Logon (msgserv = 0)
    /// 2. Message Server Logon (msgserv = 1)
    /// 3. Ini File logon
    /// </summary>
    public enum SapLogonType
    {
        /// <summary>
        /// Ini File logon method
        /// </summary>
        SapIniLogon = 0,
        /// <summary>
        /// App Server logon method
        /// </summary>
        SapAppServerLogon = 1,
        /// <summary>
        /// Message Server logon method
        /// </summary>
        SapMsgServerLogon = 2
    }

    /// <summary>
    /// Class containing methods for encoding and decoding logon alls
    /// </summary>
    public class ALFManager
    {
        #region Changes made: TI-427 Sso incorret password

        /// <summary>
        /// Password given to EncryptionHandler for both directions; changing it leaves records
        /// saved under the old value decrypting to an empty string, which PopulateObject rejects as
        /// invalid logon data.
        /// </summary>
        private const string EncryptKey = "ENCRYPTION_KEY_PLACEHOLDER";
        private const string McstrALFKey = "ALF_KEY_PLACEHOLDER";

        public ALFManager()
        {
        }

        #region V80 = 8 Changes: To support  Az06 filter driver
        private string defaultLogonLanguage = string.Empty;

        /// <summary>
        /// Method to retrieve from the Connection Details table 
        /// the logon details in the order in which
        /// they need to be stored in the alf.
        /// </summary>
        /// <param name="pdtblConnParams">Data Table containing Logon Fields</param>
        /// <returns>Encrypted String</returns>
        public string GetEncryptedSaveStringV8(DataTable pdtblConnParams)
        {
            Logger.Debug("Entering...");
            string outputString = null;

            // Only the first row is read; an empty table throws here, and GetConnectionString
            // rewraps that exception.
            DataRow connectionDetailrow = pdtblConnParams.Rows[0];

            // LogonType holds the enum's integer as text, and int.Parse throws on anything else. A
            // number outside 0 to 2 casts without error but matches no case, so outputString stays
            // null and the record begins at the EPUrl field instead of the nine positional fields.
            SapLogonType logonType = (SapLogonType)int.Parse(connectionDetailrow["LogonType"].ToString());

            // Every case writes nine fields, each followed by "<>": 0 SystemName, 1 Language, 2
            // AppServerAddress, 3 Client, 4 UserName, 5 Password, 6 SystemNumber, 7
            // MsgServerGroup, 8 MsgServerAddress. PopulateObject reads them back by these indexes.
            switch (logonType)
            {
                // All nine columns are copied. On read-back PopulateObject never restores this
                // type: the row becomes a message server logon when MsgServerAddress is non-empty,
                // and an app server logon otherwise.
                case SapLogonType.SapIniLogon:
                    outputString = connectionDetailrow["SystemName"].ToString() + "<>"
                        + connectionDetailrow["Language"].ToString() + "<>"
                        + connectionDetailrow["AppServerAddress"].ToString() + "<>"
                        + connectionDetailrow["Client"].ToString() + "<>"
                        + connectionDetailrow["UserName"].ToString() + "<>"
                        + connectionDetailrow["Password"].ToString() + "<>"
                        + connectionDetailrow["SystemNumber"].ToString() + "<>"
                        + connectionDetailrow["MsgServerGroup"].ToString() + "<>"
                        + connectionDetailrow["MsgServerAddress"].ToString() + "<>";
                    break;
                // Positions 7 and 8 are written empty, so PopulateObject's test of position 8
                // reads the record back as an app server logon.
                case SapLogonType.SapAppServerLogon:
                    outputString = connectionDetailrow["SystemName"].ToString() + "<>"
                        + connectionDetailrow["Language"].ToString() + "<>"
                        + connectionDetailrow["AppServerAddress"].ToString() + "<>"
                        + connectionDetailrow["Client"].ToString() + "<>"
                        + connectionDetailrow["UserName"].ToString() + "<>"
                        + connectionDetailrow["Password"].ToString() + "<>"
                        + connectionDetailrow["SystemNumber"].ToString() + "<>"
                        + string.Empty + "<>"
                        + string.Empty + "<>";
                    break;
                // Positions 2 and 6 are blanked. A non-empty MsgServerAddress at position 8 is
                // what makes PopulateObject restore this type.
                case SapLogonType.SapMsgServerLogon:
                    outputString = connectionDetailrow["SystemName"].ToString() + "<>"
                        + connectionDetailrow["Language"].ToString() + "<>"
                        + string.Empty + "<>"
                        + connectionDetailrow["Client"].ToString() + "<>"
                        + connectionDetailrow["UserName"].ToString() + "<>"
                        + connectionDetailrow["Password"].ToString() + "<>"
                        + string.Empty + "<>"
                        + connectionDetailrow["MsgServerGroup"].ToString() + "<>"
                        + connectionDetailrow["MsgServerAddress"].ToString() + "<>";
                    break;
            }


            // Because each case ends with "<>", the URL lands at index 9. With a URL "x" the tail
            // is "x<>EP", giving [9]="x" and [10]="EP". Without one, "<>Normal" leaves [9] empty
            // and puts "Normal" at [10].
            string urlStr = connectionDetailrow["EPUrl"].ToString();

            if (urlStr.Length > 0)
                outputString = outputString + connectionDetailrow["EPUrl"].ToString() + "<>EP";
            else
                outputString += "<>Normal";

            // Index 11 holds "App" only for app server logons; ini and message server logons both
            // write "Msg".
            if (logonType == SapLogonType.SapAppServerLogon)
                outputString += "<>" + "App";
            else
                outputString += "<>" + "Msg";

            // Qop stays 0 whenever SNC mode is off.
            short Qop;
            Qop = 0;
            // SNCMode must hold boolean text such as "True" or "False"; other text makes
            // Convert.ToBoolean throw a FormatException.
            if (System.Convert.ToBoolean(connectionDetailrow["SNCMode"].ToString()))
            {
                // TryParse leaves Qop at 0 for unparsable text, and any value of zero or less
                // becomes 9. For example, "abc" and "-3" both give 9, while "8" stays 8.
                // PopulateObject applies the same default when reading.
                short.TryParse(connectionDetailrow["SNCQop"].ToString(), out Qop);

                if (Qop <= 0)
                    Qop = 9;
            }

            // Indexes 12 to 16 hold SNCMode, SNCPartnerName, SNCLib, SNCMyName and Qop. The last
            // field has no trailing delimiter, so the record splits into exactly 17 elements. Any
            // value that contains "<>" shifts every later position.
            outputString = outputString + "<>" + connectionDetailrow["SNCMode"].ToString()
                + "<>" + connectionDetailrow["SNCPartnerName"].ToString()
                + "<>" + connectionDetailrow["SNCLib"].ToString()
                + "<>" + connectionDetailrow["SNCMyName"].ToString()
                + "<>" + Qop.ToString();
            // EncryptString returns the exception message instead of throwing, so an encryption
            // failure never reaches GetConnectionString's catch.
            outputString = EncryptionHandler.EncryptString(outputString, EncryptKey);
            Logger.Debug("Exiting...");
            return outputString;
        }
        #endregion
        /// <summary>
        /// Method to handle New Encryption, Old encryption V7.x
        /// </summary>
        /// <param name="pstrConnectionString">ALF as string</param>
        /// <param name="pdtblConnParams">Data Table containing Logon Fields populated with decrypted string</param>
        public void GetLogonFieldsFromALFString(string pstrConnectionString, DataTable pdtblConnParams)
        {
            Logger.Debug("Entering...");
            // Only null is rejected here. Any decryption failure turns into an empty string in
            // PopulateObject, which has no index 8 and so ends in the "Invalid logon data"
            // exception.
            if (pstrConnectionString != null)
            {
                this.PopulateObject(pstrConnectionString, pdtblConnParams);
                Logger.Debug("Exiting...");

            }
            else
            {
                throw new Exception("Corrupt autologon information.");
            }
        }
        /// <summary>
        /// Method to populate the Connection Details object
        /// </summary>
        /// <param name="pdtblConnParams">Data Table containing Logon Fields</param>
        /// <returns>Logon connection string</returns>
        public string GetConnectionString(DataTable pdtblConnParams)
        {
            Logger.Debug("Entering...");
            try
            {
                // A missing column or an unparsable LogonType or SNCMode is logged, then rethrown
                // as a plain Exception carrying only the message, so callers lose the original
                // exception type.
                return GetEncryptedSaveStringV8(pdtblConnParams);
            }
            catch (Exception exp)
            {
                Logger.Error("Error occured: ", exp);
                throw new Exception("An error has occured while encrypting logon details. \n\nError: " + exp.Message);
            }
        }
        /// <summary>
        /// Populate the ALFManager Object with logon data
        /// </summary>
        /// <param name="pstrFileBuffer"></param>
        private void PopulateObject(string pstrFileBuffer, DataTable pdtblConnParams)
        {
            Logger.Debug("Entering...");

            // Uses the same key constant as GetEncryptedSaveStringV8; any other key would not
            // recover the record.
            pstrFileBuffer = EncryptionHandler.DecryptString(pstrFileBuffer, EncryptKey);

            string[] arrFileBuffer;

            // StringSplitOptions.None keeps empty fields, so blank values still occupy their
            // positions and the writer's indexes stay aligned.
            arrFileBuffer = pstrFileBuffer.Split(new string[] { "<>" }, StringSplitOptions.None);

            try
            {
                // NewRow takes the table's schema, so each column named below must exist or the
                // setter throws. The row is added only at the end, which leaves the table
                // unchanged when reading fails.
                DataRow dr = pdtblConnParams.NewRow();

                // The logon type is inferred, not read: a non-empty MsgServerAddress at position 8
                // selects a message server logon, and anything else selects an app server logon.
                if (arrFileBuffer[8].Length > 0)
                {
                    dr["MsgServerGroup"] = arrFileBuffer[7];
                    dr["MsgServerAddress"] = arrFileBuffer[8];
                    dr["SystemName"] = arrFileBuffer[0];
                    dr["LogonType"] = (int)SapLogonType.SapMsgServerLogon;
                }
                else
                {
                    dr["AppServerAddress"] = arrFileBuffer[2];
                    dr["SystemNumber"] = arrFileBuffer[6];
                    dr["LogonType"] = (int)SapLogonType.SapAppServerLogon;
                }

                // SystemId and SystemName both take position 0.
                dr["SystemId"] = arrFileBuffer[0];
                dr["SystemName"] = arrFileBuffer[0];
                dr["Language"] = arrFileBuffer[1];
                dr["Client"] = arrFileBuffer[3];
                dr["UserName"] = arrFileBuffer[4];
                dr["Password"] = arrFileBuffer[5];
                // Defaults to 0 and changes only when a non-empty URL is present.
                dr["EPLogonUsing"] = 0;

                // Later indexes are read only when they exist, so shorter records still load. A
                // record ending straight after position 8's delimiter splits into ten elements
                // with an empty index 9.
                if (arrFileBuffer.Length > 9)
                {
                    dr["EPUrl"] = arrFileBuffer[9];
                    // With a URL present, EPLogonUsing becomes 1 when UserName at index 4 is
                    // non-empty and 2 when it is empty. For example, a URL with a blank user gives
                    // 2.
                    if (arrFileBuffer[9].Length > 0)
                    {
                        if (arrFileBuffer[4].Length > 0)
                            dr["EPLogonUsing"] = 0x01;
                        else
                            dr["EPLogonUsing"] = 0x02;
                    }


                    // Only index 12 is guaranteed by this check. A record with 13 to 16 elements
                    // fails on a higher index and ends in the "Invalid logon data" exception.
                    if (arrFileBuffer.Length > 12)
                    {
                        dr["SNCMode"] = Convert.ToBoolean(arrFileBuffer[12]);
                        dr["SNCPartnerName"] = arrFileBuffer[13];
                        dr["SNCLib"] = arrFileBuffer[14];
                        dr["SNCMyName"] = arrFileBuffer[15];

                        // Mirrors the writer: with SNC on, a Qop of zero or less becomes 9, and
                        // with SNC off it is stored as 0 whatever the record holds. Unlike the
                        // writer's TryParse, Convert.ToInt16 throws on non-numeric text.
                        if (Convert.ToBoolean(arrFileBuffer[12]))
                        {
                            if (Convert.ToInt16(arrFileBuffer[16]) <= 0)
                                dr["SNCQop"] = 9;
                            else
                                dr["SNCQop"] = Convert.ToInt16(arrFileBuffer[16]);
                        }
                        else
                            dr["SNCQop"] = 0;
                    }
                }
                pdtblConnParams.Rows.Add(dr);

                Logger.Debug("Exiting...");

            }
            catch (Exception exp)
            {
                Logger.Error("Error occured: ", exp);
                // The original exception is only logged; callers see a fixed message.
                throw new Exception("Invalid logon data");
            }
        }

        #region Changes made: TI-427 Sso incorret password v7.x Encyption/decryption methods

        /// <summary>
        /// Method to decode encrypted string from registry
        /// </summary>
        /// <param name="pstrValue">Encrypted value</param>
        /// <returns>Readable value</returns>
        private static string Decrpyt(string pstrValue)
        {
            // Reads the trimmed input as two-digit hex pairs and prepends each character, which
            // reverses the order. For example, "4241" gives 'B', then 'A' is prepended, so the
            // result is "AB". An odd length makes the final Substring throw.
            Logger.Debug("Entering...");
            string tmpText = string.Empty; ;
            pstrValue = pstrValue.Trim();
            for (int i = 0; i < pstrValue.Length; i += 2)
                tmpText = Convert.ToChar(Convert.ToInt32(pstrValue.Substring(i, 2), 16)) + tmpText;
            Logger.Debug("Exiting...");
            return tmpText;
        }

        /// <summary>
        /// Method to encode text
        /// </summary>
        /// <param name="pstrValue">Text to be encoded</param>
        /// <returns>Encoded value</returns>
            private static string Encrypt(string pstrValue)
        {
            // Walks from the last character to the first, appending each code as unpadded
            // uppercase hex, so "AB" becomes "4241", which Decrpyt turns back into "AB". Codes
            // below 16 yield a single digit, which breaks the pairing Decrpyt expects.
            Logger.Debug("Entering...");
            string tmpText = string.Empty;
            pstrValue = pstrValue.Trim();
            for (int i = (pstrValue.Length - 1); i >= 0; i -= 1)
                tmpText += Convert.ToInt16(Convert.ToChar(pstrValue.Substring(i, 1))).ToString("X");
            Logger.Debug("Exiting...");
            return tmpText;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// A character cipher: Crypt turns each input character into two letters from 'a' to 'p', and
    /// Decrypt reverses this with the same key. Key words and mixing state live in instance fields
    /// that both methods reset on entry, so one instance can serve only one call at a time.
    /// </summary>
    internal sealed class Cipher128
    {
        /// <summary>
        /// Assemble fills and uses indexes 0 to 7, one for each Code call.
        /// </summary>
        private long[] malngX1A0 = new long[10];
		/// <summary>
		/// Key characters fill this array from index 0, so a key longer than 18 characters throws
		/// IndexOutOfRangeException. Only indexes 0 to 15 feed Assemble and the per-character XOR.
		/// </summary>
		private long[] malngCle = new long[18];
		/// <summary>
		/// mlngX1a2 and mlngSi carry over between Code calls and between characters, while mlngI
		/// indexes malngX1A0. All three are zeroed at the start of Crypt and Decrypt so each call
		/// starts from the same state.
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
		private byte mBytC = 0;

		public string Crypt(string pstrInput, string pstrKey)
		{
			string strCodeCrypt = null; // Fonction à coder en Hexa
			int mi = 0; // integer pb en boucle for

			long mlLongueur = 0; // longueur des chaines
			long lChf1 = 0; // chf haute
			long lChf2 = 0; // chf basse

			long lRotD = 0; // rotation point tojours droite
			long lRotG = 0; // rotation point tojours gauche
			long xCode = 0; // Mot codé
			long mj = 0; // Integer pour boucle 
			string strBuf = null;

			// Conversion
			strCodeCrypt = string.Empty;
			
			mlngX1a2 = 0;
			mlngI = 0;
			mlngSi = 0;

			// Génération 8 PARTIES CLE
			for (mi = 0; mi <= 15; mi++)
				malngCle[mi] = 0;
			strBuf = pstrKey;
			mlLongueur = strBuf.Length; // longueur du password
			for (mi = 0; mi <= (mlLongueur - 1); mi++)
			{
				malngCle[mi] = Convert.ToInt32(Convert.ToChar(strBuf.Substring(mi, 1)));
			}

			// Génération strCode HEXA depuis strInput
			strBuf = pstrInput;
			mlLongueur = strBuf.Length; // longueur de la chaine
			for (mi = 0; mi <= (mlLongueur - 1); mi++)
			{
				// Convert.ToByte throws for characters above code 255, so only single-byte
				// characters can be encrypted.
				mBytC = Convert.ToByte(Convert.ToChar(strBuf.Substring(mi, 1))); // Byte de la chaine
				// Chiffrage
				Assemble();
				// Splits mlngInter into its high part and low byte. For example, 4660 (0x1234)
				// gives lRotD 18 and lRotG 52.
				lRotD = Convert.ToInt64((mlngInter / 256d * 256d - mlngInter % 256) / 256d); // rotation point tojours droite
				lRotG = mlngInter % 256; // rotation point tojours gauche
				// xCode
				xCode = 0;
				// XOR
				for (mj = 0; mj <= 15; mj++)
				{
					// The key words change with each plaintext byte before it is enciphered.
					// Decrypt applies the same XOR with the recovered byte, so both sides' keys
					// evolve identically.
					malngCle[mj] = malngCle[mj] ^ mBytC; // CodeByteActuel
				} // Next mj
				mBytC = Convert.ToByte(mBytC ^ lRotD ^ lRotG); // Partie basse CLE
				// High and low nibbles; byte 0x3C gives 3 and 12.
				lChf1 = Convert.ToInt64((mBytC / 16d * 16d - mBytC % 16) / 16d); // chf haute en décimal
				lChf2 = mBytC % 16;// chf basse
				// Adding 97 maps each nibble to 'a' through 'p', so 0x3C is written as "dm".
				strCodeCrypt = strCodeCrypt + (char)(97 + lChf1); // Ajouter à strCode
				strCodeCrypt = strCodeCrypt + (char)(97 + lChf2);
			} // Next mi
			return strCodeCrypt;
		}

		public string Decrypt(string pstrInput, string pstrKey)
		{

			string strCode = null;
			string strBuf = null;
			int mi = 0; // pb boucle for

			long mlLongueur = 0; // longueur de la chaine
			int miGr = 0; // en haut
			int miPet = 0; // en bas
			long lRotD = 0; // rotation
			long lRotG = 0;
			int mj = 0;

			// Conversion
			strCode = string.Empty;
			mlngSi = 0;
			mlngX1a2 = 0;
			mlngI = 0;
			for (mi = 0; mi <= 15; mi++)
				malngCle[mi] = 0;
			strBuf = pstrKey;
			mlLongueur = strBuf.Length; // longueur du password
			for (mi = 0; mi <= (mlLongueur - 1); mi++)
			{
				malngCle[mi] = Convert.ToInt32(Convert.ToChar(strBuf.Substring(mi, 1)));
			}
			// Génération strCode depuis strInput
			strBuf = pstrInput;
			mlLongueur = strBuf.Length;
			for (mi = 0; mi <= (mlLongueur - 1); mi++)
			{
				miGr = Convert.ToInt32(Convert.ToChar(strBuf.Substring(mi, 1)));
				// Turns the first letter of a pair into the high nibble. Letters outside 'a' to
				// 'p' are not scaled.
				if ((miGr - 97) >= 0)
				{
					miGr = miGr - 97;
					if ((miGr >= 0) && (miGr <= 15))
						miGr = miGr * 16;
				}
				// C en haut
				if (mi != mlLongueur)
					mi = mi + 1;
				// The index was advanced to read the pair's second letter, so the loop's increment
				// moves on to the next pair. An odd-length input throws here on the last
				// character.
				miPet = Convert.ToInt32(Convert.ToChar(strBuf.Substring(mi, 1)));
				if ((miPet - 97) >= 0)
				{
					miPet = miPet - 97;
					// When the second letter falls outside 'a' to 'p', mBytC keeps the previous
					// character's value.
					if ((miPet >= 0) && (miPet <= 15))
						mBytC = Convert.ToByte(miGr + miPet);
				}

				// Déchiffrage
				Assemble();
				lRotD = Convert.ToInt64((mlngInter / 256d * 256d - mlngInter % 256) / 256d); // rotation
				lRotG = mlngInter % 256;
				mBytC = Convert.ToByte(mBytC ^ lRotD ^ lRotG);
				// XOR
				for (mj = 0; mj <= 15; mj++)
				{
					// Updates the key with the recovered plaintext byte, matching Crypt's update,
					// which happens before that byte is enciphered.
					malngCle[mj] = malngCle[mj] ^ mBytC;
				} // Next mj
				strCode = strCode + (char)mBytC;
			} // Next mi
			return strCode;
		}

		/// <summary>
		/// Runs eight rounds. Each round packs two consecutive key words into a 16-bit word, chains
		/// it by XOR with the previous round's word, calls Code on that slot and XORs Code's result
		/// into mlngInter.
		/// </summary>
		private void Assemble()
		{
			malngX1A0[0] = ((malngCle[0] * 256) + malngCle[1]) % 65536;
			Code();
			mlngInter = mlngRes;
			malngX1A0[1] = malngX1A0[0] ^ ((malngCle[2] * 256) + malngCle[3]);
			Code();
			mlngInter = mlngInter ^ mlngRes;
			malngX1A0[2] = malngX1A0[1] ^ ((malngCle[4] * 256) + malngCle[5]);
			Code();
			mlngInter = mlngInter ^ mlngRes;
			malngX1A0[3] = malngX1A0[2] ^ ((malngCle[6] * 256) + malngCle[7]);
			Code();
			mlngInter = mlngInter ^ mlngRes;
			malngX1A0[4] = malngX1A0[3] ^ ((malngCle[8] * 256) + malngCle[9]);
			Code();
			mlngInter = mlngInter ^ mlngRes;
			malngX1A0[5] = malngX1A0[4] ^ ((malngCle[10] * 256) + malngCle[11]);
			Code();
			mlngInter = mlngInter ^ mlngRes;
			malngX1A0[6] = malngX1A0[5] ^ ((malngCle[12] * 256) + malngCle[13]);
			Code();
			mlngInter = mlngInter ^ mlngRes;
			malngX1A0[7] = malngX1A0[6] ^ ((malngCle[14] * 256) + malngCle[15]);
			Code();
			mlngInter = mlngInter ^ mlngRes;
			// Code has advanced mlngI to 8. Without this reset, the next Assemble would index 8
			// onward and run past the ten-element array.
			mlngI = 0;
		}
		public Cipher128()
		{
		}

		/// <summary>
		/// Mixes malngX1A0[mlngI] with the carried mlngSi and mlngX1a2 through multiplications
		/// modulo 65536. It writes the new word back into the slot, leaves its result in mlngRes
		/// and advances mlngI for the next round.
		/// </summary>
		private void Code()
		{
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
				mlngAx = (mlngAx * mlngBx) % 65536;
			mlngTmp = mlngAx;
			mlngAx = mlngCx;
			mlngCx = mlngTmp;
			if (mlngAx != 0)
			{
				mlngAx = (mlngAx * mlngSi) % 65536;
				mlngCx = (mlngAx + mlngCx) % 65536;
			}
			mlngTmp = mlngAx;
			mlngAx = mlngSi;
			mlngSi = mlngTmp;
			mlngAx = (mlngAx * mlngBx) % 65536;
			mlngDx = (mlngCx + mlngDx) % 65536;
			mlngAx = mlngAx + 1;
			// Carried into the next call's starting mlngDx, which chains rounds and characters
			// together.
			mlngX1a2 = mlngDx;
			malngX1A0[mlngI] = mlngAx;
			mlngRes = mlngAx ^ mlngDx;
			mlngI = mlngI + 1;
		}
	}
}
