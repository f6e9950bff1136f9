/*
 * Shuts down the COM-driven Excel session behind this data source and drops its references. Close
 * reads the data source configuration to decide whether to leave the workbook open, visible or
 * hidden, or to close it. When closing leaves Excel with no workbooks, it quits Excel and then
 * kills the process that owned Excel's window. On every path the finally block clears the COM
 * fields and forces a garbage collection. Dispose calls the Dispose(bool) overload and suppresses
 * finalization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.Enums;
using SpreadsheetGear;
using System.Security.Cryptography;
using Talberen.Core.ClientInterfaces;
using Talberen.Common.Logging;
using Talberen.Core.ClientUtility.ComRetry;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// close
        /// </summary>
        public override void Close()
        {
            try
            {
                TalberenLogger.Instance.LogDebug("ComExcel Close is called.");
                if (comExcelOpened)
                {
                    TalberenLogger.Instance.LogDebug("ReadOnly : comExcelOpened");
                    // The workbook is kept open only when the config does not ask to save and
                    // close, and either Excel was not hidden in the background or it was already
                    // open. Otherwise control skips to closing the workbook.
                    if (!ObjDataSourceConfig.SaveAndCloseDataFile && ((!ObjDataSourceConfig.HideExcelInBackground) || AlreadyOpen))
                    {
                        TalberenLogger.Instance.LogDebug("ReadOnly : SaveAndCloseDataFile is false");
                        // Visibility values other than Visible and Hidden leave Excel's Visible
                        // and DisplayAlerts settings unchanged.
                        switch (ObjDataSourceConfig.DataSourceBeforCloseVisibility)
                        {
                            case DataSourceVisibility.Visible:
                                {
                                    TalberenLogger.Instance.LogDebug("ReadOnly : DataSourceVisibility is visible");
                                    ComRetryAction.Action.Execute(
                                   () =>
                                   {
                                       excelApp.Visible = true;
                                       excelApp.DisplayAlerts = true;
                                   });
                                    break;
                                }
                            case DataSourceVisibility.Hidden:
                                {
                                    TalberenLogger.Instance.LogDebug("ReadOnly : DataSourceVisibility is Hidden");
                                    ComRetryAction.Action.Execute(
                                    () =>
                                    {
                                        excelApp.Visible = false;
                                    });
                                    break;
                                }
                        }
                        // A pre-existing Excel instance is handed back to the user. Interactive is
                        // restored only when excelBusyRequired is set, and the method returns
                        // without closing the workbook. The finally block still runs and clears
                        // this object's references.
                        if (_alreadyOpen)
                        {
                            TalberenLogger.Instance.LogDebug("ReadOnly : Excel is already open");
                            ComRetryAction.Action.Execute(
                                 () =>
                                 {
                                     if (excelBusyRequired)
                                         excelApp.Interactive = true;
                                 });
                            return;
                        }
                        else
                        {
                            // DisplayAlerts is turned back on only if Excel is visible at this
                            // point, whether it was made visible above or already was.
                            ComRetryAction.Action.Execute(
                               () =>
                               {
                                   if (excelApp.Visible == true)
                                   {
                                       TalberenLogger.Instance.LogDebug("ReadOnly : Excel is visible");
                                       excelApp.DisplayAlerts = true;
                                   }
                               });
                            // Returning here keeps the workbook open when the setting is Visible.
                            // With Hidden, control falls through and the workbook is closed.
                            if (this.ObjDataSourceConfig.DataSourceBeforCloseVisibility == DataSourceVisibility.Visible)
                                return;
                        }
                    }
                    ComRetryAction.Action.Execute(
                        () =>
                        {
                            mobjWorkbook.Close();
                            TalberenLogger.Instance.LogDebug("ReadOnly : Excel workbook is now closed.");
                        });
                    // The count is read after this workbook is closed. Excel is therefore quit
                    // only when no other workbooks remain open in the instance.
                    int workbookCount = excelApp.Workbooks.Count;
                    TalberenLogger.Instance.LogError($"ReadOnly: ExcelAPP WorkBook counts {workbookCount}.");
                    if (workbookCount == 0)
                    {
                        string versionNumber = excelApp.Version;
                        int windowData = 0;
                        versionNumber = versionNumber.Trim();
                        // Under Excel 2000 the window handle is looked up by the application
                        // caption. Later versions expose it through Hwnd. In both cases the handle
                        // is taken before Quit.
                        XLVersion versionAsChar = GetVersionAsNumber(versionNumber);
                        if (versionAsChar == XLVersion.XL2000)
                        {
                            string title = excelApp.Caption;
                            //WindowHanddle From title.
                            windowData = FindWindowByCaption(IntPtr.Zero, title).ToInt32();
                        }
                        else
                        {
                            windowData = excelApp.Hwnd;
                        }
                        TalberenLogger.Instance.LogError($"ReadOnly: ExcelAPP WindowHandle : {windowData}");
                        TalberenLogger.Instance.LogError($"ReadOnly: Excel App Quit Started.");
                        excelApp.Quit();
                        TalberenLogger.Instance.LogError($"ReadOnly: Excel App Quit Ended.");
                        // The saved handle leads to the owning process id, and that process is
                        // killed after Quit. A zero handle or a zero process id skips the kill.
                        if (windowData > 0)
                        {
                            uint processId;
                            GetWindowThreadProcessId((IntPtr)windowData, out processId);
                            if (processId != 0)
                            {
                                // Get running process using process id
                                Process process = System.Diagnostics.Process.GetProcessById((int)processId);
                                if (process != null)
                                {
                                    TalberenLogger.Instance.LogError($"ReadOnly: Excel Process Kill Started.");
                                    process.Kill();
                                    TalberenLogger.Instance.LogError($"ReadOnly: Excel Process Kill Closed.");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // This block runs on every path: normal completion, the early returns, and
                // exceptions caught above. Because comExcelOpened is reset, a second Close call
                // performs only this cleanup.
                comExcelOpened = false;
                excelApp = null;
                mobjWorkbook = null;
                excelWindow = null;
                // A fresh empty list replaces the row sources, so later reads see no stale
                // entries.
                MlstRowSources = new List<string>();
                // Collecting and then waiting for pending finalizers lets wrappers for the COM
                // objects just set to null be finalized now rather than at some later collection.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                TalberenLogger.Instance.LogError($"ReadOnly: Excel App Closed Finished.");
            }
            TalberenLogger.Instance.LogDebug("Excel application is closed");
        }

        ///<summary>
        /// Release unmnaged object
        /// </summary>
        public void Dispose()
        {
            // Cleanup runs through Dispose(true), and SuppressFinalize then tells the runtime not
            // to call a finalizer for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
            TalberenLogger.Instance.LogError($"ReadOnly: ComExcel Dispose is getting called.");
        }
    }
}
