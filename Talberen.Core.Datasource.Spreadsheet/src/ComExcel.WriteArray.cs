/*
 * Writes a two-dimensional array into a named cell range on the row-source worksheet through Excel
 * COM automation. The range is looked up under ComRetryAction, then skipped when protected,
 * refused when merged cells exist, and cleared first for log columns. The value assignment sits in
 * a loop that sleeps and looks the range up again after a failure, and repeats only when that
 * lookup raises particular COM errors.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Threading;
using Talberen.Core.ClientData.Resources;
using Talberen.Core.ClientUtility.ComRetry;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel
    {
        /// <summary>
        /// Returns without writing when strRange is null, empty or whitespace, and assigns the
        /// whole array in a single Value call.
        /// </summary>
        public override void Write<T>(string strRange, T[,] strValues)
        {
            dynamic objRange;
            if (string.IsNullOrWhiteSpace(strRange))
            {
                return;
            }

            objRange = null;

            ComRetryAction.Action.Execute(() =>
            {
                objRange = mobjWorkbook.Worksheets[RowSourceName].Range[strRange];
            });            

            // A protected range is skipped silently, while merged cells below raise a
            // DataSourceException.
            if (CheckRangeProtected(objRange) == true)
            {
                return;
            }

            if (MergeCellExist(strRange) == true)
                throw new DataSourceException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_UnableToWriteData"));

            // On a protected sheet only contents are cleared, otherwise only formats; a
            // COMException with the checked code waits for Excel, and any other COMException here
            // is ignored.
            if (IsLogColumn == true)
            {
                try
                {
                    if (WorksheetProtected == true)
                    {
                        ComRetryAction.Action.Execute(() =>
                        {
                            objRange.ClearContents();
                        });
                    }
                    else
                    {
                        ComRetryAction.Action.Execute(() =>
                        {
                            objRange.ClearFormats();
                        });
                    }                    
                }
                catch (COMException ex)
                {
                    if (ex.ErrorCode == -2146777998)
                    {
                        WaitForExcelBusyWhileClearingFormat(objRange);
                    }
                }
            }
            
            TalberenLogger.Instance.LogDebug("Writing in cell Range: " + strRange);
            bool retry = false;
            do
            {
                try
                {
                    // objRange may have been replaced by the lookup in the catch below, so each
                    // pass writes through the latest range reference.
                    objRange.Value = strValues;
                    retry = false;
                }
                catch (Exception ex)
                {
                    if (ex is COMException)
                    {
                        // This COM error code is rethrown at once, with no sleep or new lookup.
                        if (((COMException)ex).ErrorCode == -2146827284)
                        {
                            throw;
                        }
                    }

                    // Reset before the lookup so that only the two COM codes below keep the loop
                    // going; any other outcome, a successful lookup included, rethrows the
                    // original write error.
                    retry = false;
                    Thread.Sleep(2000);
                    ComRetryAction.Action.Execute(() =>
                    {
                        try
                        {
                            objRange = mobjWorkbook.Worksheets[RowSourceName].Range[strRange];
                        }
                        catch (COMException arx)
                        {
                            if (arx.ErrorCode == -2147418111 || arx.ErrorCode == -2147417846)
                            {
                                retry = true;
                                throw;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    });
                    if (!retry)
                    {
                        throw;
                    }
                }

            } while (retry);
        }
    }
}
