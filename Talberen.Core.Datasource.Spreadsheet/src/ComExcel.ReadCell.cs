using System;
using System.Data;
using Talberen.Core.Datasource;
using Talberen.Core.ClientData;
using Talberen.Core.ClientInterfaces;
using Talberen.Core.ClientUtility;
using Talberen.Core.ClientUtility.ComRetry;
using DataSource = Talberen.Core.ClientData.DataSource;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// Check row range is protected or not
        /// </summary>
        /// <param name="pobjRange">object: range value to check</param>
        /// <returns>bookean: protected = true / otherwise false</returns>
        private bool CheckRangeProtected(dynamic pobjRange)
        {
            bool value = false;
            // A sheet missing from dictSheetProtect is never checked and the range is reported as
            // not protected.
            if (dictSheetProtect.ContainsKey(this.RowSourceName))
                ComRetryAction.Action.Execute(() =>
                {
                    // Locked is compared only when the sheet is recorded as protected and the
                    // value is not DBNull; a range of mixed locked and unlocked cells gives
                    // DBNull, so it counts as not protected.
                    if (dictSheetProtect[this.RowSourceName] && Convert.IsDBNull(pobjRange.Locked) == false && pobjRange.Locked == true)
                    {
                        value = true;
                    }
                });
            return value;
        }

        /// <summary>
        /// To Read value at specified cell address.
        /// </summary>
        /// <param name="pstrCellAddress">string: Address of the cell to read</param>
        /// <returns>string: cell value or empty in case it is null or Cell is not exist</returns>
        private string ReadCell(string pstrCellAddress)
        {
            string sValue = string.Empty;
            object outValue = null;
            // Any failure, after the retries, is swallowed and the cell reads as empty, the same
            // as a blank or missing cell.
            try
            {
                ComRetryAction.Action.Execute(() =>
                {
                    #region Using Text properties
                    //if using text then you need to add MAxlength in datasource then it will abe better performance to canle over huge sheet.
                    if (this.ObjDataSourceConfig.ObjReadPattern == DataSource.ReadPattern.Text)
                    {
                        // Text returns the displayed text, so its result depends on the column
                        // width and the number format.
                        outValue = mobjWorkbook.Worksheets[RowSourceName].Range[pstrCellAddress].Text;
                    }
                    #endregion

                    #region Using Value2 Properties.
                    //Value2  use for Date Format
                    else
                    {
                        // Value2 returns the raw value without Date or Currency conversion, so a
                        // date comes back as its serial number.
                        outValue = mobjWorkbook.Worksheets[RowSourceName].Range[pstrCellAddress].Value2;
                    }
                    #endregion
                });
            }
            catch
            {
            }
            if (outValue == null)
            {
                sValue = string.Empty;
            }
            else
            {
                sValue = outValue.ToString();
            }
            return sValue;
        }
    }
}
