namespace Talberen.Core.ClientUtility
{
    using System;
    using System.Linq;

    /// <summary>
    /// Class SpreadSheetUtilityforServer
    /// </summary>
    public static class SpreadSheetUtilityforServer
    {
        #region Fields

        /// <summary>
        /// The multiplier for the first letter of a column name
        /// </summary>
        private const int EXCEL_FIRST_LETTER = 26;

        /// <summary>
        /// The multiplier for the second letter of a column name
        /// </summary>
        private const int EXCEL_SECOND_LETTER = 26;

        /// <summary>
        /// The maximum number of columns
        /// </summary>
        private const int MAXCOLS = 16384;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Checks whether the cell name is exceeding the limitation of excel.
        /// Cell range A - XFD, 1 - 1048576
        /// </summary>
        /// <param name="pstrFieldname">The PSTR fieldname.</param>
        /// <param name="pstrFileName">Name of the PSTR file.</param>
        /// <returns><c>true</c> if [is valid excel column] [the specified PSTR fieldname]; otherwise, <c>false</c>.</returns>
        public static bool CellExists(string pstrFieldname, string pstrFileName)
        {
            int columnnumber = 0;
            int numberindex = 0;
            int letterindex = 0;

            // ToUpper runs before the try block, so a null field name throws
            // NullReferenceException instead of returning false; the null check below only catches
            // the empty string.
            pstrFieldname = pstrFieldname.ToUpper(System.Globalization.CultureInfo.InvariantCulture);

            try
            {
                if (string.IsNullOrEmpty(pstrFieldname))
                {
                    return false;
                }

                // The loop scans right to left, so letters are weighted by how many letters have
                // been seen so far. Digits must all sit to the right of every letter, which makes
                // "A1B" fail.
                for (int i = pstrFieldname.Length - 1; i >= 0; i--)
                {
                    // Only the ASCII ranges 'A'-'Z' (65-90) and '0'-'9' (48-57) are accepted. Any
                    // other character, including a space or '$', rejects the whole name.
                    if ((pstrFieldname[i] > 64 && pstrFieldname[i] < 91) || (pstrFieldname[i] > 47 && pstrFieldname[i] < 58))
                    {
                        if (pstrFieldname[i] > 47 && pstrFieldname[i] < 58)
                        {
                            if (letterindex > 0)
                            {
                                return false;
                            }
                            else
                            {
                                // Because the scan goes leftwards, this ends up holding the index
                                // of the leftmost digit, which is where the row part begins.
                                numberindex = i;
                            }
                        }
                        else
                        {
                            // Each letter counts as 1 to 26 in base 26. For example, "AB" gives
                            // 2*1 + 1*26 = 28, and "XFD" gives 4 + 6*26 + 24*676 = 16384.
                            columnnumber += Convert.ToInt32((pstrFieldname[i] - 064) * Math.Pow(26, letterindex));
                            letterindex++;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // A zero numberindex means there is no digit, or the name begins with a digit.
                // Either way there is no letter before the row, so the name is rejected.
                if (numberindex == 0 || columnnumber == 0)
                {
                    return false;
                }

                long rownumber;
                // The result of TryParse is ignored. A row too long for a long leaves rownumber at
                // 0, and the range check below then rejects it.
                long.TryParse(pstrFieldname.Substring(numberindex), out rownumber);

                // Files ending in .xls get the old limits of 256 columns and 65536 rows. Every
                // other extension gets 16384 columns and 1048576 rows.
                if (pstrFileName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                {
                    if ((columnnumber <= 256) && (columnnumber > 0) && (rownumber <= 65536) && (rownumber > 0))
                    {
                        return true;
                    }
                }
                else
                {
                    if ((columnnumber <= 16384) && (columnnumber > 0) && (rownumber <= 1048576) && (rownumber > 0))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Checks whether the column name is exceeding the limitation of excel column name.
        /// </summary>
        /// <param name="pstrFieldname">The PSTR fieldname.</param>
        /// <param name="pstrFileName">Name of the PSTR file.</param>
        /// <returns><c>true</c> if [is column exists] [the specified PSTR fieldname]; otherwise, <c>false</c>.</returns>
        public static bool ColumnExists(string pstrFieldname, string pstrFileName)
        {
            int columnnumber = 0;
            int index = 0;

            // A null name throws here, before the try block. Unlike CellExists, this method has no
            // lower bound on the column, because an empty string returns early.
            pstrFieldname = pstrFieldname.ToUpper(System.Globalization.CultureInfo.InvariantCulture);

            try
            {
                if (string.IsNullOrEmpty(pstrFieldname))
                {
                    return false;
                }

                for (int i = pstrFieldname.Length - 1; i >= 0; i--)
                {
                    if (pstrFieldname[i] < 'A' || pstrFieldname[i] > 'Z')
                    {
                        return false;
                    }

                    // Same base-26 weighting as in CellExists. A very long name can make the value
                    // overflow, and the empty catch turns that exception into false.
                    columnnumber += Convert.ToInt32((pstrFieldname[i] - 064) * Math.Pow(26, index));
                    index++;
                }

                if (pstrFileName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                {
                    if (columnnumber <= 256)
                    {
                        return true;
                    }
                }
                else
                {
                    if (columnnumber <= 16384)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Gets the name of the column for SSG.
        /// </summary>
        /// <param name="intCol">The int col.</param>
        /// <returns>The column name.</returns>
        public static string GetColumnNameForSSG(int intCol)
        {
            string result = string.Empty;
            int dividend = Convert.ToInt32(intCol);

            // Bijective base 26 has no zero digit, so the value is decremented before each digit
            // is taken. For example, 28 becomes 27, giving 'B' (27 % 26 = 1) with 1 carried, then
            // 0 gives 'A', so the result is "AB". Zero or a negative value gives an empty string.
            while (dividend > 0)
            {
                dividend--;
                result = Convert.ToChar(65 + (dividend % 26)).ToString() + result;
                dividend /= 26;
            }

            return result;
        }

        /// <summary>
        /// Gets the name of the column from cell.
        /// </summary>
        /// <param name="pstrCellAdress">The PSTR cell adress.</param>
        /// <returns>The column name.</returns>
        public static string GetColumnNamefromCell(string pstrCellAdress)
        {
            short sepindex = 0;
            string mstrColumnName = string.Empty;

            // get the index of the seperator between row and column number in cell address
            for (; sepindex < pstrCellAdress.Length; sepindex++)
            {
                // Only uppercase letters count as the column part. A lowercase address yields an
                // empty name, so callers must upper-case the address first.
                if (pstrCellAdress[sepindex] < 'A' || pstrCellAdress[sepindex] > 'Z')
                {
                    break;
                }
            }

            // if a column exist then
            if (sepindex > 0)
            {
                // Get the column name from the the cell adress
                mstrColumnName = pstrCellAdress.Substring(0, sepindex);
            }

            return mstrColumnName;
        }

        /// <summary>
        /// Gets the column number from cell.
        /// </summary>
        /// <param name="celladdress">The celladdress.</param>
        /// <returns>The column number.</returns>
        public static int GetColumnNumberFromCell(string celladdress)
        {
            string columnAsString = GetColumnNamefromCell(celladdress);
            // An address with no leading uppercase letters gives an empty name, and that comes
            // back as -1.
            return GetColumnNumberForSSG(columnAsString);
        }

        /// <summary>
        /// Gets the column number for SSG.
        /// </summary>
        /// <param name="strMappedColumn">The STR mapped column.</param>
        /// <returns>The column number.</returns>
        public static int GetColumnNumberForSSG(string strMappedColumn)
        {
            char cFirst = ' ';
            char cSecond = ' ';
            char cThird = ' ';
            int iResult = -1;

            // A null argument throws here. An empty string ends up returning -1.
            strMappedColumn = strMappedColumn.Trim().ToUpperInvariant();

            // For a "Sheet:Col" form only the part after the colon is used. Any other number of
            // parts leaves the colon in place, and the regex then rejects the text.
            if (strMappedColumn.Contains(":"))
            {
                var ar = strMappedColumn.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (ar.Count() == 2)
                {
                    strMappedColumn = ar[1];
                }
            }

            int length = strMappedColumn.Trim().Length;
            System.Text.RegularExpressions.Regex regEx = new System.Text.RegularExpressions.Regex("[^A-Z]");

            // Only names of one to three letters are converted. Longer names skip the switch and
            // keep -1.
            if (!regEx.IsMatch(strMappedColumn))
            {
                switch (length)
                {
                    case 1:
                        char.TryParse(strMappedColumn.Substring(0, 1), out cFirst);
                        iResult = cFirst - 64;
                        break;
                    case 2:
                        char.TryParse(strMappedColumn.Substring(0, 1), out cFirst);
                        char.TryParse(strMappedColumn.Substring(1, 1), out cSecond);
                        iResult = cFirst - 64;
                        // Horner form: for "AB", (1*26) + 2 = 28.
                        iResult = (iResult * EXCEL_FIRST_LETTER) + (cSecond - 64);
                        break;
                    case 3:
                        char.TryParse(strMappedColumn.Substring(0, 1), out cFirst);
                        char.TryParse(strMappedColumn.Substring(1, 1), out cSecond);
                        char.TryParse(strMappedColumn.Substring(2, 1), out cThird);

                        iResult = cFirst - 64;
                        iResult = (iResult * EXCEL_FIRST_LETTER) + (cSecond - 64);
                        iResult = (iResult * EXCEL_SECOND_LETTER) + (cThird - 64);
                        break;
                }
            }

            if (iResult != -1)
            {
                // A three-letter name can reach 18278 (ZZZ), so values above the 16384-column
                // limit are turned into -1.
                if (iResult > MAXCOLS)
                {
                    iResult = -1;
                }
            }

            return iResult;
        }

        /// <summary>
        /// Gets the row number from cell.
        /// </summary>
        /// <param name="pstrCellAdress">The PSTR cell adress.</param>
        /// <returns>The row number.</returns>
        public static long GetRowNumberFromCell(string pstrCellAdress)
        {
            pstrCellAdress = pstrCellAdress.ToUpperInvariant();
            bool status = false;
            long iOutput = -1;
            string mstrColumnName = GetColumnNamefromCell(pstrCellAdress);
            if (!string.IsNullOrEmpty(mstrColumnName))
            {
                // Replace removes every copy of the column text, not just the leading one. Letters
                // after the row make TryParse fail, which gives -1.
                pstrCellAdress = pstrCellAdress.Replace(mstrColumnName, string.Empty);
                status = long.TryParse(pstrCellAdress, out iOutput);
            }

            if (status)
            {
                return iOutput;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Check the column name validation
        /// </summary>
        /// <param name="strMappedValue">The mapped value.</param>
        /// <returns>
        /// True for successful operation and false for unsuccessful operation.
        /// </returns>
        public static bool IsValidExcelColumn(string strMappedValue)
        {
            char cFirst = ' ';
            char cSecond = ' ';
            char cThird = ' ';
            int iResult = -1;

            if (string.IsNullOrWhiteSpace(strMappedValue))
            {
                return false;
            }
            else
            {
                // The rules here match GetColumnNumberForSSG, except that null or blank input
                // returns false instead of throwing.
                strMappedValue = strMappedValue.Trim().ToUpperInvariant();

                if (strMappedValue.Contains(":"))
                {
                    var ar = strMappedValue.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (ar.Count() == 2)
                    {
                        strMappedValue = ar[1];
                    }
                }

                int length = strMappedValue.Trim().Length;
                System.Text.RegularExpressions.Regex regEx = new System.Text.RegularExpressions.Regex("[^A-Z]");

                if (!regEx.IsMatch(strMappedValue))
                {
                    switch (length)
                    {
                        case 1:
                            char.TryParse(strMappedValue.Substring(0, 1), out cFirst);
                            iResult = cFirst - 64;
                            break;
                        case 2:
                            char.TryParse(strMappedValue.Substring(0, 1), out cFirst);
                            char.TryParse(strMappedValue.Substring(1, 1), out cSecond);
                            iResult = cFirst - 64;
                            iResult = (iResult * EXCEL_FIRST_LETTER) + (cSecond - 64);
                            break;
                        case 3:
                            char.TryParse(strMappedValue.Substring(0, 1), out cFirst);
                            char.TryParse(strMappedValue.Substring(1, 1), out cSecond);
                            char.TryParse(strMappedValue.Substring(2, 1), out cThird);

                            iResult = cFirst - 64;
                            iResult = (iResult * EXCEL_FIRST_LETTER) + (cSecond - 64);
                            iResult = (iResult * EXCEL_SECOND_LETTER) + (cThird - 64);
                            break;
                    }
                }
                else
                {
                    return false;
                }

                if (iResult == -1)
                {
                    return false;
                }
                else
                {
                    if (iResult > MAXCOLS)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Validate the sheet name for the valid charactors.
        /// </summary>
        /// <param name="pstrSheetName">Name of the psTR sheet.</param>
        /// <returns><c>true</c> if [is valid worksheet name] [the specified psTR sheet name]; otherwise, <c>false</c>.</returns>
        public static bool ValidateSheetName(string pstrSheetName)
        {
            // A sheet name must be 1 to 31 characters long. A null name throws
            // NullReferenceException rather than returning false.
            if (pstrSheetName.Length > 31 || pstrSheetName.Length == 0)
            {
                return false;
            }
            else
            {
                // These are the characters a worksheet name may not contain. Any one of them makes
                // the name invalid.
                string invalidSheetNameCharacters = "?*[]/\\:";

                int iCount = invalidSheetNameCharacters.Length;
                for (int jj = 0; jj < iCount; jj++)
                {
                    if (pstrSheetName.IndexOf(invalidSheetNameCharacters[jj]) != -1)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion Methods
    }
}
