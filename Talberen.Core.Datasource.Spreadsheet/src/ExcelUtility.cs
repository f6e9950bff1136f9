using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Talberen.Core.Datasource.Spreadsheet
{
    /// <summary>
    /// Provides helper methods that assist in formatting and validation of strings in a Excel context.
    /// </summary>
    public static class ExcelUtility
    {
        /// <summary>
        /// Retrieves the column name segment of an excel cell address.
        /// </summary>
        /// <param name="pstrCellAdress">An specified excel cell reference made up of a column(A-Z) and row(1-1048576).</param>
        /// <returns>Returns a string containing the column name associated with the cell address.</returns>
        public static string GetColumnNamefromCell(string pstrCellAdress)
        {
            pstrCellAdress = pstrCellAdress.ToUpperInvariant();
            short index = 0;
            string columnName = string.Empty;
            for (; index < pstrCellAdress.Length; index++)
            {
                // The column part ends at the first non-letter, so "AB12" gives "AB" and "12"
                // gives an empty string.
                if (!((pstrCellAdress[index] >= 'A') && (pstrCellAdress[index] <= 'Z')))
                {
                    break;
                }
            }
            if (index > 0)
            {
                columnName = pstrCellAdress.Substring(0, index);
            }
            return columnName.ToUpperInvariant();
        }

        /// <summary>
        /// Verifies if a specified excel cell reference is valid or not
        /// </summary>
        /// <param name="pstrFieldname">Excel cell in the format of AA1, valid coulmn is A-Z, row 1- 1048576</param>
        /// <returns>Returns <code>True</code> if the range is valid else returns <code>False</code></returns>
        public static bool CellExists(string pstrFieldname, string pstrFileName)
        {
            int digit = 0;
            int length = 0, rows = 0;
            pstrFieldname = pstrFieldname.ToUpper(CultureInfo.InvariantCulture);
            try
            {
                if(string.IsNullOrEmpty(pstrFieldname))
                {
                    return false;
                }
                for (int index = pstrFieldname.Length - 1; index >= 0; index--)
                {
                    if((pstrFieldname[index] > 64 && pstrFieldname[index] < 91 ) || (pstrFieldname[index] > 47 && pstrFieldname[index] < 58))
                    {
                        if(pstrFieldname[index] > 47 && pstrFieldname[index] < 58)
                        {
                            if (rows > 0)
                            {
                                return false;
                            }
                            length = index; //length has mark where is the row starts;
                        }
                        else
                        {
                            // Letters add base-26 values from the right with A as 1; for example
                            // "AB" gives 2 + 1×26 = 28.
                            digit += Convert.ToInt32((pstrFieldname[index] - 64) * Math.Pow(26, rows));
                            rows++;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                // Both a column and a row part must be present, so "A" and "12" are rejected.
                if(length== 0 || digit == 0)
                {
                    return false;
                }
                long val = Convert.ToInt64(pstrFieldname.Substring(length));
                // .xls files allow 256 columns and 65536 rows; all other names allow 16384 columns
                // and 1048576 rows.
                if (pstrFileName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                {
                    if (digit <= 256 && digit > 0 && val <= 65536 && val > 0)
                    {
                        return true;
                    }
                }
                else
                {
                    if (digit <= 16384 && digit > 0 && val <= 1048576 && val > 0)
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
        /// Verifies if a specified excel column reference is valid or not
        /// </summary>
        /// <param name="pstrFieldname">Excel column in the format of AA, valid coulmn is A-Z</param>
        /// <returns>Returns <code>True</code> if the range is valid else returns <code>False</code></returns>
        public static bool ColumnExists(string pstrFieldname, string pstrFileName)
        {
            int digit = 0;
            int rows = 0;
            pstrFieldname = pstrFieldname.ToUpper(CultureInfo.InvariantCulture);
            try
            {
                if(string.IsNullOrEmpty(pstrFieldname))
                {
                    return false;
                }
                for(int index = pstrFieldname.Length - 1; index >= 0; index--)
                {
                    if ((pstrFieldname[index] < 'A') || (pstrFieldname[index] > 'Z')) 
                    { 
                        return false; 
                    }
                    digit += Convert.ToInt32((pstrFieldname[index] - 64) * Math.Pow(26, rows));
                    rows++;
                }
                if (pstrFileName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                {
                    if (digit <= 256)
                    {
                        return true;
                    }
                }
                else
                {
                    if (digit <= 16384)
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
        /// Provides a check to validate if the name fo the Worksheet has invalid characters and is not empty.
        /// </summary>
        /// <param name="pstrSheetName">The name of the excel worksheet to be validated</param>
        /// <returns>Returns <code>True</code> if the sheet name is valid else returns <code>False</code></returns>
        public static bool ValidateSheetName(string pstrSheetName)
        {
            // Sheet names must be 1 to 31 characters and contain none of ? * [ ] / \ :.
            if ((pstrSheetName.Length > 31) || (pstrSheetName.Length == 0))
            {
                return false;
            }
            string invalidCharacters = @"?*[]/\:";
            int len = invalidCharacters.Length;
            for(int invNo = 0; invNo < len; invNo++)
            {
                if (pstrSheetName.IndexOf(invalidCharacters[invNo]) != -1)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Retrieves the row number segment of an excel cell address
        /// </summary>
        /// <param name="pstrCellAdress">An specified excel cell reference made up of a column(A-Z) and row(1-1048576)</param>
        /// <returns>Returns an integer containing the row number of the cell address, would return -1 when a wrong cell address is passed</returns>
        public static long GetRowNumberFromCell(string pstrCellAdress)
        {
            pstrCellAdress = pstrCellAdress.ToUpperInvariant();
            bool result = false;
            long parsedResult = -1;
            string columnName = GetColumnNamefromCell(pstrCellAdress);
            if (!string.IsNullOrEmpty(columnName))
            {
                // Every occurrence of the column letters is removed, and the rest must parse as a
                // whole number or -1 is returned.
                pstrCellAdress = pstrCellAdress.Replace(columnName, string.Empty);
                result = long.TryParse(pstrCellAdress, out parsedResult);
            }
            if (result)
            {
                return parsedResult;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Retrieves the column name of the specified column number 
        /// </summary>
        /// <param name="intCol">A Short that represents the column number that needs to be converted to name [A-Z]</param>
        /// <returns>Returns a string representing the column name [A-Z]</returns>
        public static string GetColumnNameForSSG(Int16 intCol)
        {
            string excelColumnName = string.Empty;
            int dividend = Convert.ToInt32(intCol);

            // Bijective base 26: decrementing first maps 26 to "Z" and 27 to "AA"; zero or
            // negative gives an empty string.
            while (dividend > 0)
            {
                dividend--;
                int modulo = dividend % 26;

                // Convert to char and prepend the letter to the output.
                excelColumnName = (Convert.ToChar(65 + modulo)).ToString() + excelColumnName;

                dividend = dividend / 26;
            }
            return excelColumnName;
        }

        /// <summary>
        /// Retrieves the column name of the specified column number 
        /// </summary>
        /// <param name="intCol">A Int that represents the column number that needs to be converted to name [A-Z]</param>
        /// <returns>Returns a string representing the column name [A-Z]</returns>
        public static string GetColumnNameForSSG(int intCol)
        {
            string excelColumnName = string.Empty;
            int dividend = Convert.ToInt32(intCol);

            while (dividend > 0)
            {
                dividend--;
                int modulo = dividend % 26;

                // Convert to char and prepend the letter to the output.
                excelColumnName = (Convert.ToChar(65 + modulo)).ToString() + excelColumnName;

                dividend = dividend / 26;
            }
            return excelColumnName;
        }

        /// <summary>
        /// Returns an integer representing the column number for the specified column name
        /// </summary>
        /// <param name="strMappedColumn">a strin representing the column name of the excel sheet [A-Z].</param>
        /// <returns>Returns int or -1 if the column name is an invalid column name</returns>
        public static int GetColumnNumberForSSG(string strMappedColumn)
        {
            char c1 = ' ', c2 = ' ', c3 = ' ';
            int intColNumber = -1;
            int colLength = strMappedColumn.Trim().Length;
            strMappedColumn = strMappedColumn.Trim().ToUpperInvariant();
            Regex objRegEx = new Regex(@"[^A-Z]");
            if (!objRegEx.IsMatch(strMappedColumn))
            {
                switch (colLength)
                {
                    case 1:
                        c1 = Convert.ToChar(strMappedColumn.Substring(0, 1));
                        intColNumber = Convert.ToInt16(c1 - 64);
                        break;
                    case 2:
                        c1 = Convert.ToChar(strMappedColumn.Substring(0, 1));
                        c2 = Convert.ToChar(strMappedColumn.Substring(1, 1));
                        intColNumber = Convert.ToInt16(c1 - 64);
                        intColNumber = Convert.ToInt16((intColNumber * 26) + (c2 - 64));
                        break;
                    case 3:
                        c1 = Convert.ToChar(strMappedColumn.Substring(0, 1));
                        c2 = Convert.ToChar(strMappedColumn.Substring(1, 1));
                        c3 = Convert.ToChar(strMappedColumn.Substring(2, 1));

                        intColNumber = (c1 - 64);
                        intColNumber = (intColNumber * 26) + (c2 - 64);
                        intColNumber = (intColNumber * 26) + (c3 - 64);
                        break;
                }
            }
            if (intColNumber != -1 && intColNumber > 16384)
            {
                intColNumber = -1;
            }
            return intColNumber;
        }
        /// <summary>
        /// An empty value or one over three letters leaves the number at -1 and is rejected, as is
        /// anything past 16384.
        /// </summary>
        public static bool IsValidExcelColumn(string strMappedValue)
        {
            char c1 = ' ', c2 = ' ', c3 = ' ';
            int intColNumber = -1;
            int colLength = strMappedValue.Trim().Length;
            strMappedValue = strMappedValue.Trim().ToUpperInvariant();
            Regex objRegEx = new Regex(@"[^A-Z]");
            if (!objRegEx.IsMatch(strMappedValue))
            {
                switch (colLength)
                {
                    case 1:
                        char.TryParse(strMappedValue.Substring(0, 1), out c1);
                        intColNumber = Convert.ToInt16(c1 - 64);
                        break;
                    case 2:
                        char.TryParse(strMappedValue.Substring(0, 1), out c1);
                        char.TryParse(strMappedValue.Substring(1, 1), out c2);
                        intColNumber = Convert.ToInt16(c1 - 64);
                        intColNumber = Convert.ToInt16((intColNumber * 26) + (c2 - 64));
                        break;
                    case 3:
                        char.TryParse(strMappedValue.Substring(0, 1), out c1);
                        char.TryParse(strMappedValue.Substring(1, 1), out c2);
                        char.TryParse(strMappedValue.Substring(2, 1), out c3);

                        intColNumber = (c1 - 64);
                        intColNumber = (intColNumber * 26) + (c2 - 64);
                        intColNumber = (intColNumber * 26) + (c3 - 64);
                        break;
                }
            }
            else
            {
                return false;
            }
            if (intColNumber == -1 || intColNumber > 16384)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Verifies if a specified row number is valid or not
        /// </summary>
        /// <param name="pRowNumber"></param>
        /// <returns></returns>
        public static bool ValidateExcelRowNumber(XLVersion version,int pRowNumber)
        {
            if (version > XLVersion.XL2003)
            {
                if (pRowNumber <= 1048576)
                {
                    return true;
                }
            }
            else
            {
                if (pRowNumber <= 65536)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
