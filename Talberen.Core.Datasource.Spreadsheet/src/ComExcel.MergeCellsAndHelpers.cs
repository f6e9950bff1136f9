using System;
using SG = SpreadsheetGear;
using Talberen.Common.Logging;
using Talberen.Core.ClientUtility.ComRetry;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        #region MergeCellandProtect

        /// <summary>
        /// On MergeCellExist checks if the cell
        /// has merge condition or not.
        /// </summary>
        /// <param name="range">Intended Range</param>
        /// <returns>True or False</returns>
        public override bool MergeCellExist(string range)
        {
            bool bRet = false;

            // The worksheet is looked up again on each call, so a change to RowSourceName applies
            // at once.
            ComRetryAction.Action.Execute(() =>
            {
                dynamic objWorksheet = this.mobjWorkbook.Worksheets[this.RowSourceName];
                dynamic objRange = objWorksheet.Range[range];
                object objtemp = objRange.MergeCells;
                string temp = Convert.ToString(objtemp);
                // A MergeCells value that converts to an empty string (for example, a null result)
                // is treated the same as "TRUE", so the method returns true in both cases.
                if (String.IsNullOrEmpty(temp) || temp.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                {
                    //Single cell or Merged cell
                    bRet = true;
                }
            });

            return bRet;
        }

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.mobjWorkbook != null)
                    {
                        // Dispose the workbook
                        ComRetryAction.Action.Execute(() => this.mobjWorkbook.Dispose());
                    }
                }
            }
            // This is set even when disposing is false, so a later Dispose(true) will not release
            // the workbook.
            this.disposed = true;
        }
        #endregion

        /// <summary>
        /// Takes the path of the file and 
        /// returns path in UNC format
        /// </summary>
        /// <param name="pstrFileName">File Path</param>
        /// <returns>UNC path</returns>
        private static string GetUNCPath(string pstrFileName)
        {
            TalberenLogger.Instance.LogDebug("Get universal path of a file");
            int lError = 0;
            int lErrorMoreData = 234;
            int lInfoLevel = 1;

            //if path is already in UNC format return it.
            if (pstrFileName.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase) ||
                pstrFileName.StartsWith("//", StringComparison.OrdinalIgnoreCase))
            {
                return pstrFileName;
            }

            // This assumes a drive-letter path such as "H:\x.xlsx". Only the drive is resolved,
            // and the rest of the path is appended unchanged.
            string strNetWorkPath = pstrFileName.Substring(0, 2); // "H:"
            UNIVERSAL_NAME_INFO utin = new UNIVERSAL_NAME_INFO();
            int bufSize = System.Runtime.InteropServices.Marshal.SizeOf(utin);

            int retVal = WNetGetUniversalName(strNetWorkPath, lInfoLevel, ref utin, ref bufSize);

            // 234 is the Win32 ERROR_MORE_DATA code: the structure was too small, and bufSize now
            // holds the size the second call needs.
            if (lErrorMoreData == retVal)
            {
                IntPtr ptrBuf = System.Runtime.InteropServices.Marshal.AllocHGlobal(bufSize); //allocate the memory
                try
                {
                    // The second call writes into unmanaged memory of the reported size, because
                    // the returned name strings are stored after the structure.
                    retVal = WNetGetUniversalName(strNetWorkPath, lInfoLevel, ptrBuf, ref bufSize);
                    if (lError == retVal)
                    {
                        utin = (UNIVERSAL_NAME_INFO)System.Runtime.InteropServices.Marshal.PtrToStructure(ptrBuf, typeof(UNIVERSAL_NAME_INFO));
                    }
                }
                finally
                {
                    // The buffer is freed even if marshalling throws, so the unmanaged memory does
                    // not leak.
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrBuf); // Free the allocated memory                  
                }
            }

            // If either call fails, the original path is returned unchanged.
            if (retVal == lError)
            {
                pstrFileName = utin.LpUniversalName.ToString() + pstrFileName.Substring(2);
                return pstrFileName;
            }
            else
            {
                TalberenLogger.Instance.LogDebug("Universal path found");
                return pstrFileName;
            }
        }

        /// <summary>
        /// GetVersionAsNumber takes client version information
        /// and parses them to retrievie client version number to clients.
        /// </summary>
        /// <param name="pstrVersion">Client Version String</param>
        /// <returns>Client Version XLVersion</returns>
        private static XLVersion GetVersionAsNumber(string pstrVersion)
        {
            TalberenLogger.Instance.LogDebug("Getting the version number of the installed Excel");
            XLVersion version = XLVersion.XL2003;
            int index = pstrVersion.IndexOf(".", StringComparison.OrdinalIgnoreCase);
            string strVersionNumber = string.Empty;
            try
            {
                // With no dot, or a dot at position 0, no digits are read and the XL2003 default
                // stands.
                if (index > 0)
                {
                    for (int i = 0; i < index; i++)
                    {
                        char intChar = Convert.ToChar(pstrVersion.Substring(i, 1));
                        if (intChar >= '0' & intChar <= '9')
                        {
                            strVersionNumber += pstrVersion.Substring(i, 1);
                        }
                        else
                        {
                            // Only the leading run of digits before the first dot is used. For
                            // example, "12a.0" gives 12.
                            break;
                        }
                    }
                }

                if (strVersionNumber.Length > 0)
                {
                    // Casting an int to an enum does not check it against the defined members, so
                    // any leading number is kept, even one with no named XLVersion value. For
                    // example, "16.0.1234" becomes 16.
                    version = (XLVersion)Convert.ToInt32(strVersionNumber);
                }
            }
            catch
            {
                TalberenLogger.Instance.LogWarning("Exception found while getting Version number of the installed Excel");
                version = XLVersion.XL2003;
            }

            TalberenLogger.Instance.LogDebug("Version number of the installed Excel is found");
            return version;
        }

        /// <summary>
        /// Is Cell takes a input as Column 
        /// returns whether the column is part 
        /// of a cell or not.
        /// </summary>
        /// <param name="pstrColumnCell">Cell Range Address</param>
        /// <returns>Bool</returns>
        private static bool IsCell(string pstrColumnCell)
        {
            string strColumnCell = pstrColumnCell.ToUpperInvariant();
            for (int i = strColumnCell.Length - 1; i >= 0; i--)
            {
                // The characters between '/' and ':' are exactly '0' through '9'. So "A1" returns
                // true and "A:C" returns false.
                if (strColumnCell[i] > '/' && strColumnCell[i] < ':')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// CheckRangeProtected takes a Range
        /// and checks if the sheet
        /// and range is protected or not.
        /// </summary>
        /// <param name="pstrRange">Range EG: A1:B3</param>
        /// <returns>True or False</returns>
        private bool CheckRangeProtected(string pstrRange)
        {
            bool bRetval = false;

            if (this.dictSheetProtect.ContainsKey(this.RowSourceName))
            {
                dynamic objRange = null;

                // The range is fetched inside the retry wrapper, so a failed COM call is retried.
                // The protection check itself runs outside it.
                ComRetryAction.Action.Execute(() =>
                {
                    dynamic objWorksheet = this.mobjWorkbook.Worksheets[this.RowSourceName];
                    objRange = objWorksheet.Range[pstrRange];
                });

                // Only sheets listed in dictSheetProtect are checked. Any other sheet is reported
                // as unprotected without touching COM.
                bRetval = this.CheckRangeProtected(objRange);
            }

            return bRetval;
        }

        #endregion //End Of MergeCellandProtect
    }
}
