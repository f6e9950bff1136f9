/*
 * Finds a running Excel instance that has the data source workbook open, then reads column and
 * range details from the shared workbook. GetWorkbookObjectFromProcess walks every process named
 * "Excel" and asks GetExcelApplicationInProcess for each one's Application object. That method
 * finds the first child window of class "EXCEL7" through EnumChildProc, then reaches the native
 * object model through accessibility interop. The helpers at the end turn column letters into
 * numbers and read the last cell of the RowSourceName sheet's used range from mobjWorkbook.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Dynamic;
using System.Text;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using System.Reflection;
using System.Globalization;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// Returns the Application object, not the workbook, of an instance whose open workbook
        /// matches DataSourceName and is writable. If no writable match exists, it falls back to an
        /// application holding a read-only match, and otherwise returns null.
        /// </summary>
        private object GetWorkbookObjectFromProcess()
        {
            TalberenLogger.Instance.LogDebug("Entered into process method.");

            Process[] excelProcesses = Process.GetProcessesByName("Excel");
            try
            {
                if (excelProcesses != null && excelProcesses.Length > 0)
                {
                    object selectedWorkbook = null;

                    foreach (Process process in excelProcesses)
                    {
                        try
                        {
                        dynamic excelObject = GetExcelApplicationInProcess(process);

                        if (excelObject != null)
                        {
                            TalberenLogger.Instance.LogDebug("Excel object found From Process - GetWorkbookObjectFromProcess");

                            // A single instance can hold several workbooks, so each one is checked
                            // rather than only the active one.
                            int workBookCount = excelObject.Workbooks.Count;
                            if (workBookCount > 0)
                            {
                                TalberenLogger.Instance.LogDebug(string.Format("Excel application workbooks count : {0}", workBookCount));

                                // Excel collections are 1-based, so the index runs from 1 up to
                                // Count inclusive.
                                for (int workBookIndex = 1; workBookIndex <= workBookCount; workBookIndex++)
                                {
                                    string workBookFullName = excelObject.Workbooks[workBookIndex].FullName;
                                    TalberenLogger.Instance.LogDebug(string.Format("Workbook found From Process : {0}", workBookFullName));

                                    string processFileName = System.IO.Path.GetFileName(workBookFullName);
                                    string dataSourceFileName = System.IO.Path.GetFileName(DataSourceName);

                                    // The whole path is compared, ignoring case, so a workbook
                                    // with the same file name in another folder does not match.
                                    if (workBookFullName.Equals(DataSourceName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        TalberenLogger.Instance.LogDebug(string.Format("Workbook found From Process : {0}", workBookFullName));

                                        if (excelObject.Workbooks[workBookIndex].ReadOnly == false)
                                        {
                                            TalberenLogger.Instance.LogDebug("Workbook found From Process and it's not readonly");
                                            // A writable match ends the whole scan at once, even
                                            // if other processes are still left.
                                            return excelObject;
                                        }
                                        else
                                        {
                                            // this is relevant in the scenario where records are available in multiple files
                                            // for multiple files with the same name, this will then only ever return the
                                            // first instance that's not readonly.
                                            TalberenLogger.Instance.LogDebug("Workbook found From Process nut it's readonly");
                                            // The assignment is replaced by any later read-only
                                            // match, so the scan goes on looking for a writable
                                            // copy.
                                            selectedWorkbook = excelObject;
                                        }
                                    }
                                }
                            }
                        }
                        }
                        catch (Exception ex)
                        {
                            // A failing instance is skipped so the remaining processes are still scanned.
                            TalberenLogger.Instance.LogError(ex.Message, ex);
                        }
                    }

                    return selectedWorkbook;
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the per-process scan ends the whole search with null.
                TalberenLogger.Instance.LogError(ex.Message, ex);
                return null;
            }

            return null;
        }

        private object GetExcelApplicationInProcess(Process process)
        {
            // A process with no main window reports a zero handle and is skipped.
            int hWnd = (int)process.MainWindowHandle;

            if (hWnd != 0)
            {
                int hWndChild = 0;
                var enumFunc = new EnumChildCallback(EnumChildProc);
                // EnumChildProc writes the matching child handle back through hWndChild, which
                // stays 0 if no child matches.
                EnumChildWindows(hWnd, enumFunc, ref hWndChild);

                if (hWndChild != 0)
                {
                    var guid = new Guid("{00020400-0000-0000-C000-000000000046}");
                    ExcelWindow excelWindow = null;

                    // The GUID's bytes are passed as the identifier of the interface requested for
                    // the window's native object model.
                    int hr = AccessibleObjectFromWindow(hWndChild, unchecked((uint)OBJID.OBJID_NATIVEOM),
                                                        guid.ToByteArray(), ref excelWindow);

                    // A negative HRESULT means failure; in that case excelWindow is not used and
                    // null is returned.
                    if (hr >= 0)
                    {
                        // The Application property is read late-bound through reflection, because
                        // the window object is only known at run time.
                        object excelApplication = excelWindow.GetType()
                                                            .InvokeMember("Application",
                                                                            BindingFlags.GetProperty, null, excelWindow, null, CultureInfo.InvariantCulture);

                        return excelApplication;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Callback for child-window enumeration. Returning false stops the enumeration, so only
        /// the first child whose class is "EXCEL7" is stored in lParam.
        /// </summary>
        private bool EnumChildProc(int hwndChild, ref int lParam)
        {
            var buf = new StringBuilder(128);
            // The class name is read into a 128-character buffer, which is enough for the short
            // "EXCEL7" name being compared.
            GetClassName(hwndChild, buf, 128);
            if (buf.ToString() == "EXCEL7")
            {
                lParam = hwndChild;
                return false;
            }

            return true;
        }

        public virtual void EventDel_CellsChange(object Target)
        {

        }
        /// <summary>
        /// Reads the letters as a base-26 number whose digits run 1 to 26, for example "AB" gives B
        /// = 2 × 1 plus A = 1 × 26, which is 28. It expects only uppercase letters, and an empty
        /// name gives 0.
        /// </summary>
        protected int GetColumnNumber(string name)
        {
            int number = 0;
            int pow = 1;
            for (int i = name.Length - 1; i >= 0; i--)
            {
                number += (name[i] - 'A' + 1) * pow;
                pow *= 26;
            }
            return number;
        }
        protected string GetUsedRangeLastCell()
        {
            // The address has the form "$A$1:$D$20", or just "$B$2" when the used range is a
            // single cell.
            string usedAddress = mobjWorkbook.Worksheets[RowSourceName].UsedRange.Address;
            string[] addressParts = usedAddress.Split(':');
            string lastCell;
            // For "$A$1:$D$20" the part after the colon gives "D20", and a single-cell address
            // such as "$B$2" gives "B2".
            if (addressParts.Length > 1)
            {
                lastCell = addressParts[1].Replace("$", "");
            }
            else
            {
                lastCell = addressParts[0].Replace("$", "");
            }

            return lastCell;
        }
    }
}
