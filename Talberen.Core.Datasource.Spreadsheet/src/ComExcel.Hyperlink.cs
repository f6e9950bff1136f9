/*
 * Writes a hyperlink into one cell of the RowSourceName worksheet of the open workbook through
 * late-bound COM calls, each wrapped in ComRetryAction.Action.Execute. The range is resolved
 * first, and nothing is written when CheckRangeProtected reports it protected. The range is then
 * checked for AllowEdit before any change. For log columns the cell is cleared first; then the
 * hyperlink is added and text wrapping is turned on.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.Resources;
using Talberen.Core.ClientUtility;
using Talberen.Core.ClientUtility.ComRetry;


namespace Talberen.Core.Datasource.Spreadsheet
{
    /// <summary>
    /// Implements Excel data source with Office COM object.
    /// </summary>
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// Writes string value in Excel cell and converts as hyperlink if its valid
        /// </summary>
        /// <param name="cell">Cell id</param>
        /// <param name="value">Cell value</param>

        public override void WriteHyperlink(string cell, string value)
        {
            // Declared outside the retry lambdas so every later step works on the same range
            // object.
            dynamic objRange = null;
            ComRetryAction.Action.Execute(() =>
            {
                objRange = ((dynamic)mobjWorkbook).Worksheets[RowSourceName].Range[cell];
            });
            // When the range is reported protected, the method returns without logging or writing
            // anything.
            if (CheckRangeProtected(objRange) != true)
            {
                TalberenLogger.Instance.LogDebug("Writing in cell Range:" + cell);
                TalberenLogger.Instance.LogDebug("Writing hyperlink:" + value);
                ComRetryAction.Action.Execute(() =>
                {
                    // A range that cannot be edited stops the write with a DataSourceException
                    // naming the workbook.
                    if (objRange.AllowEdit == false)
                    {
                        throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ReadOnlyFile"), ((dynamic)mobjWorkbook).Name));
                    }
                });

                if (IsLogColumn)
                {
                    try
                    {
                        // On a protected sheet only the contents are cleared; otherwise only the
                        // formats are cleared.
                        if (WorksheetProtected)
                        {
                            ComRetryAction.Action.Execute(() =>
                            {
                                //clear content
                                objRange.ClearContents();
                            });
                        }
                        else
                        {
                            ComRetryAction.Action.Execute(() =>
                            {
                                //clear format
                                objRange.ClearFormats();
                            });
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        // Only this error code leads to the wait; any other COMException from
                        // clearing is ignored and writing goes on.
                        if (ex.ErrorCode == -2146777998)
                        {
                            WaitForExcelBusyWhileClearingFormat(objRange);
                        }
                    }
                }

                try
                {
                    ComRetryAction.Action.Execute(() =>
                    {
                        // Address and display text both come from value, with the display text
                        // prefixed by an apostrophe; any failure here or in setting WrapText is
                        // swallowed, so the caller sees no error.
                        objRange.Hyperlinks.Add(objRange, value, Type.Missing, Type.Missing, "'"+ value);
                        objRange.WrapText = true;
                    });
                }
                catch { }
            }
        }
    }
}
