/*
 * Helper routines for the COM-backed Excel data source. They check that the open workbook has the
 * sheet named by RowSourceName, clear a range's contents or formats, set COM properties through
 * late-bound reflection, log and swallow formatting failures, and evaluate a SUMIF over ranges of
 * the row-source sheet. Most COM calls run inside ComRetryAction.Action.Execute. The methods share
 * the mobjWorkbook and excelApp fields and RowSourceName. EvaluateSumIf reads mobjWorkbook without
 * a null check, so the workbook must already be open.
 */
using System;
using System.Data;
using Talberen.Core.ClientData.Resources;
using System.Globalization;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Talberen.Core.ClientUtility.ComRetry;
using Talberen.Core.ClientUtility;
using Talberen.Core.ClientInterfaces;
using Talberen.Core.ClientData;
using System.Collections.Concurrent;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        #region " Methods "

        /// <summary>
        /// This method is used to check the non addin datasource is valid work sheet or not.
        /// </summary>
        private void ValidateObjects()
        {
            ComRetryAction.Action.Execute(() =>
               {
                   if (mobjWorkbook == null)
                   {
                       throw new DataSourceException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_OpenDataFile"));
                   }
                   else
                   {
                       bool sheetExist = false;
                       // Excel COM collections are 1-based, so the loop runs from 1 through Count
                       // inclusive. Names are compared ignoring case under the current culture, so
                       // "Data" matches a sheet named "DATA".
                       int count = mobjWorkbook.Worksheets.Count;
                       for (int i = 1; i <= count; i++)
                       {
                           if (mobjWorkbook.Worksheets[i].Name.Equals(RowSourceName, StringComparison.CurrentCultureIgnoreCase))
                           {
                               sheetExist = true;
                               break;
                           }
                       }
                       if (!sheetExist)
                       {
                           // The missing sheet's name fills the placeholder in the localized
                           // message.
                           throw new DataSourceException(String.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), RowSourceName));
                       }
                   }
               });
        }

        /// <summary>
        /// this method clear formats of given range of column only when excel is in busy mode
        /// </summary>
        /// <param name="objRange"></param>
        private void WaitForExcelBusyWhileClearingFormat(dynamic objRange)
        {
            try
            {
                // Each attempt, including every recursive retry, first waits one second.
                System.Threading.Thread.Sleep(1000);
                // On a protected sheet only the contents are cleared. Otherwise only the formats
                // are cleared, and the values stay.
                if (WorksheetProtected)
                    ComRetryAction.Action.Execute(() =>
                    {
                        objRange.ClearContents();
                    });
                else
                    ComRetryAction.Action.Execute(() =>
                    {
                        objRange.ClearFormats();
                    });

            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Only this error code starts another attempt by recursion. Any other COMException
                // is silently dropped, and exceptions of other types propagate.
                if (ex.ErrorCode == -2146777998)
                {
                    WaitForExcelBusyWhileClearingFormat(objRange);
                }
            }
        }

        private void SetPropertyValue(object pObject, string pstrPropName, object[] pParameters)
        {
            SetPropertyValue(pObject, pstrPropName, pParameters, null);
        }

        /// <summary>
        /// The property is set by name on the object's runtime type through SetProperty binding.
        /// The name is trimmed first, so " Value " works. The shorter overload passes a null
        /// culture.
        /// </summary>
        private void SetPropertyValue(object pObject, string pstrPropName, object[] pParameters, CultureInfo culture)
        {
            try
            {
                ComRetryAction.Action.Execute(() =>
                {
                    pObject.GetType().InvokeMember(pstrPropName.Trim(),
                System.Reflection.BindingFlags.SetProperty, null, pObject, pParameters, culture);
                });
            }
            catch (Exception ex)
            {
                // The exception is logged at debug level and then rethrown with its stack intact.
                TalberenLogger.Instance.LogDebug("Exception occurred :" + ex);
                throw;
            }
        }

        private void SwallowFormattingException(Action action, string formatName)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Only formatName and the exception message are logged. The exception is not
                // rethrown, so a failed format step does not stop the caller.
                TalberenLogger.Instance.LogError(string.Format("Exception swallowed on Formatting Excel Range, Format Name - {0}, Exception - {1} ", formatName, ex.Message));
            }
        }



        public override object EvaluateSumIf(string range1, string range2, string conditiononrange2)
        {
            // Type.Missing leaves an argument omitted when its range string is null or empty. For
            // example, with range1 "A1:A5", condition ">10" and an empty range2, the cells in
            // A1:A5 that are greater than 10 are summed.
            object xValues = Type.Missing;
            object yValues = Type.Missing;
            if (!string.IsNullOrEmpty(range1))
            {
                xValues = mobjWorkbook.Worksheets[RowSourceName].Range[range1];
            }
            if (!string.IsNullOrEmpty(range2))
            {
                yValues = mobjWorkbook.Worksheets[RowSourceName].Range[range2];
            }

            object result = excelApp.WorksheetFunction.SumIf(xValues, conditiononrange2, yValues);

            return result;
        }

        #endregion " Methods "
    }
}
