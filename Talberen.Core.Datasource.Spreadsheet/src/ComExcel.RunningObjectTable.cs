/*
 * Looks up a running Excel instance that has this data source's workbook open. It first asks
 * GetWorkbookObjectFromProcess for an object and returns it if there is one. Otherwise it walks
 * the COM Running Object Table, compares each moniker's display name with the UNC form of
 * DataSourceName, and returns the Parent of the matching object. Two specific COM error codes
 * become a DataSourceException carrying the localized IDM_ExcelInEdit message; any other exception
 * is logged and yields null.
 */
using System;
using System.Runtime.InteropServices;
using Talberen.Core.ClientData.Resources;
using Talberen.Core.ClientData;
using Talberen.Core.ClientUtility;
using Talberen.Core.ClientUtility.ComRetry;
using System.Runtime.InteropServices.ComTypes;
using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.Datasource.Spreadsheet
{
    /// <summary>
    /// Represents a Spreadsheet which uses Excel through COM interop
    /// </summary>
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// Reads the XL object from ROT.
        /// </summary>
        /// <returns>the excel object</returns>
        public object ReadXLobjectFromROT()
        {
            TalberenLogger.Instance.LogDebug("Getting Excel object from ROT of system");

            IRunningObjectTable runningObjectTable = null;
            IEnumMoniker enumMonikerInterface = null;
            dynamic excelApplication = null;
            // Computed before the try block, so an exception from GetUNCPath is not handled by the
            // catch below.
            var uncName = GetUNCPath(this.DataSourceName);

            try
            {
                TalberenLogger.Instance.LogDebug($"Data Source Name {this.DataSourceName}");


                // excelApplication has just been set to null, so this lookup runs on every call.
                if (excelApplication == null)
                {
                    excelApplication = GetWorkbookObjectFromProcess();
                }
                if (excelApplication != null)
                {
                    TalberenLogger.Instance.LogDebug("excel object found from ROT or process");
                    return excelApplication;
                }


                TalberenLogger.Instance.LogDebug("excel object not found from ROT or process");

                IntPtr pFetched = IntPtr.Zero;  //NULL
                // A nonzero result or a null table ends the search with null; the finally block
                // still runs.
                if (GetRunningObjectTable(0, out runningObjectTable) != 0 || runningObjectTable == null)
                {
                    return null;
                }

                // get the enum
                runningObjectTable.EnumRunning(out enumMonikerInterface);
                enumMonikerInterface.Reset();
                IMoniker[] moniker = new IMoniker[1];
                // Next returns 0 while it has fetched one moniker into moniker[0]; passing
                // IntPtr.Zero means the fetched count is not written back.
                while (enumMonikerInterface.Next(1, moniker, pFetched) == 0)
                {
                    //GetDisplayName requries bind context
                    IBindCtx bindctx;
                    // A fresh bind context is made for each entry and released as soon as the
                    // display name has been read.
                    CreateBindCtx(0, out bindctx);
                    string monikerDisplayName;
                    moniker[0].GetDisplayName(bindctx, null, out monikerDisplayName);
                    Marshal.ReleaseComObject(bindctx);
                    TalberenLogger.Instance.LogDebug($"Current ROT File name : {monikerDisplayName}");

                    // The whole display name must equal the UNC path, ignoring case, so
                    // "\\SERVER\Share\Book.xlsx" matches "\\server\share\book.xlsx" but not a
                    // longer path.
                    if (string.Compare(monikerDisplayName, uncName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        dynamic comObject;
                        TalberenLogger.Instance.LogDebug($"Final ROT File name : {monikerDisplayName}");
                        TalberenLogger.Instance.LogDebug($"Final unc data source File name : {uncName}");

                        // get the object
                        runningObjectTable.GetObject(moniker[0], out comObject);
                        ComRetryAction.Action.Execute(() =>
                        {
                            excelApplication = comObject.Parent;
                        });
                        if (excelApplication != null)
                        {
                            TalberenLogger.Instance.LogDebug("Final Excel object found");
                        }
                        // Returns on the first match even if Parent gave null, so later table
                        // entries are not checked.
                        return excelApplication;
                    }
                }
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError("Exception found while getting excel object from ROT", ex);
                // The exception returned by GetException, not ex itself, is the one tested for an
                // ExternalException error code.
                var originalException = GetException(ex);
                ExternalException e = originalException as ExternalException;
                if (e != null)
                {
                    if (e.ErrorCode == -2147418111 ||
                        e.ErrorCode == -2147417846)
                    {
                        throw new DataSourceException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ExcelInEdit"));
                    }
                }
                // Other failures are treated the same as not finding the workbook.
                return null;
            }
            finally
            {

                // Runs on every exit path, including the early returns above, releasing the table
                // and enumerator if they were obtained.
                if (runningObjectTable != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(runningObjectTable);

                }

                if (enumMonikerInterface != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(enumMonikerInterface);
                }

            }

            if (excelApplication != null)
            {
                TalberenLogger.Instance.LogDebug("Got the excel object from ROT");
            }

            // Reached only when the enumeration ends without any display name matching the UNC
            // path.
            return null;
        }
    }
}
