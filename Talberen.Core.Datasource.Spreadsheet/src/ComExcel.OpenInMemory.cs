/*
 * Starts a hidden Excel instance through late-bound COM if none exists yet, adds a blank workbook
 * and names its active sheet after RowSourceName. It then reads Excel's UI language ID with COM
 * retries. If that read still fails, the ID falls back to 1033. Any other failure is logged and
 * rethrown as a DataSourceException.
 */
using Microsoft.Extensions.Logging;
using System;
using Talberen.Common.Logging;
using Talberen.Core.ClientData;
using Talberen.Core.ClientUtility;
using Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel:Excel,IDisposable
    {
        void OpenInMemory()
        {
            try
            {
                // Later calls reuse the existing excelApp and workbook, so only the language
                // lookup runs again.
                if (excelApp == null)
                {
                    // Get the Excel type.
                    Type excelType = Type.GetTypeFromProgID("Excel.Application");

                    // Create an instance of the Excel application.
                    excelApp = Activator.CreateInstance(excelType);
                    excelApp.DisplayAlerts = false;
                    excelApp.Visible = false;

                    mobjWorkbook = excelApp.Workbooks.Add(Type.Missing);
                    
                    //Set worksheet Name
                    mobjWorkbook.ActiveSheet.Name = RowSourceName;
                    comExcelOpened = true;
                }

                try
                {
                    ComRetryAction.Action.Execute(() =>
                    {
                        // The UI language ID is retried on transient COM failures.
                        excelLanguageID = excelApp.LanguageSettings.LanguageID[Microsoft.Office.Interop.Excel.MsoAppLanguageID.msoLanguageIDUI];
                    });
                }
                catch
                {
                    // Reached only after the retries give up; this inner catch keeps a language
                    // failure from failing the whole open.
                    excelLanguageID = 1033;
                }
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError(ex.Message, ex);
                // Only the message is passed on; the original exception survives in the log alone.
                throw new DataSourceException(ex.Message);
            }
        }

    }
}
