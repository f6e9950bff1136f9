/*
 * Opens the Excel workbook named by DataSourceName through COM automation, or hands off to the
 * in-memory path when the configuration asks for it. It reuses the held Excel instance, else one
 * read from the ROT, else a newly created Excel.Application, and records whether the workbook
 * counts as already open and whether a new workbook may be added. Every COM call runs inside
 * ComRetryAction so that it can be retried. Once a workbook is found, opened or added, its sheet
 * names refill MlstRowSources and the protection flag of RowSourceName is stored. Failures surface
 * as DataSourceException, and some COM error codes map to specific resource messages.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using Talberen.Common.Logging;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.Enums;
using Talberen.Core.ClientData.Resources;
using Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// comExcelOpened becomes true only after the whole sequence finishes without throwing; any
        /// failure along the way ends in a DataSourceException instead.
        /// </summary>
        public override void Open()
        {
            // In-memory mode returns at once, so none of the COM state below is read or changed.
            if (ObjDataSourceConfig.InMemory)
            {
                OpenInMemory();
                return;
            }
            TalberenLogger.Instance.LogDebug("Opening Excel workbook with the specified filename : " + DataSourceName);
            try
            {
                int intWBCount = 0;

                // A null excelApp means no instance is held yet, and only this path allows a blank
                // workbook to be added later; a held instance sets canAddNewWorkbook to false.
                if (excelApp == null)
                {
                    TalberenLogger.Instance.LogDebug("ExcelAppObject is null in savedInstance.");
                    canAddNewWorkbook = true;
                    excelApp = this.ReadXLobjectFromROT();
                    if (excelApp == null)
                    {
                        TalberenLogger.Instance.LogError(string.Format("ReadOnly : excelapp object not found from ROT"));
                        // Neither held nor found in the ROT, so Excel is started from its ProgID
                        // with its alert prompts turned off.
                        Type objClassType = Type.GetTypeFromProgID("Excel.Application");
                        excelApp = Activator.CreateInstance(objClassType);
                        excelApp.DisplayAlerts = false;
                    }
                    else
                        if (excelApp.Visible)
                        _alreadyOpen = true;
                }
                else
                {
                    // With a held instance the workbook is treated as already open, and a
                    // protected workbook aborts the run before any workbook lookup happens.
                    canAddNewWorkbook = false;
                    if (excelBusyRequired)
                    {
                        // Only when excelBusyRequired is set does the code first call Wait with
                        // the current time, under retry.
                        ComRetryAction.Action.Execute(() => { excelApp.Wait(DateTime.Now); });
                    }
                    _alreadyOpen = true;
                    if (workbookProtected)
                    {
                        TalberenLogger.Instance.LogError(string.Format("Run aborted as workbook {0} is password protected. Please remove password protection and try again.", DataSourceName));
                        throw new Exception(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_RunAborted"), DataSourceName));
                    }
                }

                try
                {
                    // The UI language id is read for later use; if reading it fails for any
                    // reason, the fallback below is used.
                    ComRetryAction.Action.Execute(() => excelLanguageID = Convert.ToInt32(excelApp.LanguageSettings.LanguageID(Microsoft.Office.Interop.Excel.MsoAppLanguageID.msoLanguageIDUI)));
                }
                catch
                {
                    //1033 indicates language name - En-US
                    excelLanguageID = 1033;
                }

                // The window state is changed only when Excel is not hidden, and only for
                // Minimized or Maximized; any other visibility value leaves the window as it is.
                if (!ObjDataSourceConfig.HideExcelInBackground)
                {
                    switch (ObjDataSourceConfig.DataSourceAfterOpenVisibilty)
                    {
                        case DataSourceVisibility.Minimized:
                            ComRetryAction.Action.Execute(() => { excelApp.WindowState = Microsoft.Office.Interop.Excel.XlWindowState.xlMinimized; });
                            break;
                        case DataSourceVisibility.Maximized:
                            ComRetryAction.Action.Execute(() => { excelApp.WindowState = Microsoft.Office.Interop.Excel.XlWindowState.xlMaximized; });
                            break;
                    }
                }
                ComRetryAction.Action.Execute(() => intWBCount = excelApp.Workbooks.Count);
                if (intWBCount > 0)
                {
                    mobjWorkbook = null;
                    // Workbooks is indexed from 1, so the loop runs from 1 to Count inclusive.
                    // Names are compared case-insensitively, so "Report.xlsx" matches
                    // "report.XLSX".
                    for (int intFile = 1; intFile <= intWBCount; intFile++)
                    {
                        string workBookName = string.Empty;
                        ComRetryAction.Action.Execute(() => workBookName = excelApp.Workbooks.Item(intFile)?.Name.ToString());
                        if (workBookName.Equals(DataSourceName,
                                                StringComparison.OrdinalIgnoreCase))
                        {
                            ComRetryAction.Action.Execute(() => { mobjWorkbook = excelApp.Workbooks.Item(intFile); });
                            break;
                        }
                    }
                    // If no open workbook matched, the file is opened by DataSourceName in the
                    // same Excel instance.
                    if (mobjWorkbook == null)
                    {
                        ComRetryAction.Action.Execute(() => { mobjWorkbook = excelApp.Workbooks.Open(DataSourceName); });
                    }
                }
                else
                {
                    // With no workbook open, a blank workbook is added only when the file does not
                    // exist and adding is allowed; otherwise the file is opened by name.
                    if (!File.Exists(DataSourceName) && canAddNewWorkbook)
                    {
                        ComRetryAction.Action.Execute(() => { mobjWorkbook = excelApp.Workbooks.Add(); });
                    }
                    else
                    {
                        ComRetryAction.Action.Execute(() => { mobjWorkbook = excelApp.Workbooks.Open(DataSourceName); });
                    }
                }
                if (mobjWorkbook != null)
                {
                    string readOnlyMessage = string.Format("Readonly : Reading excel workbook: {0}", mobjWorkbook.ReadOnly);
                    TalberenLogger.Instance.LogDebug(readOnlyMessage);
                    // The list is cleared before it is refilled, so calling Open again does not
                    // keep the sheet names from an earlier call.
                    MlstRowSources.Clear();
                    intWBCount = 0;

                    ComRetryAction.Action.Execute(() => intWBCount = mobjWorkbook.Sheets.Count);
                    //Storing the worksheets inside the excel datasource into the mlstRowsource
                    for (int intCount = 1; intCount <= intWBCount; intCount++)
                    {
                        string rowSourceName = string.Empty;
                        // Sheet names are trimmed, so " Data " is stored as "Data", and
                        // RowSourceName must match this trimmed form to be found below.
                        ComRetryAction.Action.Execute(() => rowSourceName = mobjWorkbook.Sheets.Item(intCount).Name.Trim().ToString());
                        MlstRowSources.Add(rowSourceName);
                        TalberenLogger.Instance.LogError($"Readonly : Excel workbook names : Names - {rowSourceName} ");
                    }

                    //logic to identify the sheets that contains specific protection range settings
                    dictSheetProtect = new Dictionary<string, bool>();
                    // Protection is read only for RowSourceName and only when that sheet exists.
                    // Because the dictionary is rebuilt on each call, it holds at most that one
                    // entry.
                    if (MlstRowSources.Contains(RowSourceName))
                    {
                        bool blnProtect = false;
                        ComRetryAction.Action.Execute(() => blnProtect = (bool)mobjWorkbook.Sheets[RowSourceName].ProtectContents);
                        dictSheetProtect[RowSourceName] = blnProtect;
                        WorksheetProtected = blnProtect;
                    }
                }
                comExcelOpened = true;
            }
            catch (ExternalException comex)
            {
                TalberenLogger.Instance.LogError(comex.Message, comex);
                // Two error codes map to the edit-mode message and one to the incorrect-password
                // message; every other COM error gets the generic open-failure message. The
                // original exception is only logged.
                if (comex.ErrorCode == unchecked((int)0x80010001) || comex.ErrorCode == unchecked((int)0x8001010A))
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ExcelInEditMode"), DataSourceName));
                }
                else if (comex.ErrorCode == unchecked((int)0x800A03EC))
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_IncorrectPassword"), DataSourceName));
                }
                else
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_DataFileOpenFailed"), DataSourceName));
                }
            }
            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException rbex)
            {
                // Binder errors come from the dynamic calls on excelApp, for example a member
                // missing at run time. Only their message is kept.
                TalberenLogger.Instance.LogError(rbex.Message, rbex);
                throw new DataSourceException(rbex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception, including the password-protection abort above, is logged
                // and rethrown with its message kept.
                TalberenLogger.Instance.LogError(ex.Message, ex);
                throw new DataSourceException(ex.Message);
            }
            TalberenLogger.Instance.LogDebug("Excel object is created successfully");
        }
    }
}
