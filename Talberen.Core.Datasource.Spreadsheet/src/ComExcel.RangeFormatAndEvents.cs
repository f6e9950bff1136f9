/*
 * Reads the number format of a range on the worksheet named by RowSourceName through a retry
 * wrapper, switches on Excel event raising, and unwraps nested exceptions down to the innermost
 * one.
 */
using System;
using Talberen.Core.ClientData;
using Talberen.Core.ClientUtility.ComRetry;
using Talberen.Core.FinxServiceProxy.Data;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Talberen.Core.Datasource.Spreadsheet{
    /// <summary>
    /// Implementation of the COM Interface for spreadsheet - source
    /// </summary>
    public partial class ComExcel : Excel, IDisposable
    {
        public string ReadRangeFormat(string pstrRange)
        {
            // Starting as an empty string means the method returns an empty string if the lambda
            // never assigns a format.
            dynamic objRange = string.Empty;
            ComRetryAction.Action.Execute(() =>
            {
                objRange = mobjWorkbook.Worksheets[RowSourceName].Range[pstrRange].NumberFormat;
            });
            return objRange.ToString();
        }
        protected virtual void RegisterEvents()
        {
            //register any event handlers related excel here
            excelApp.EnableEvents = true;
        }

        /// <summary>
        /// Follows the InnerException chain recursively, so A wrapping B wrapping C returns C.
        /// </summary>
        private Exception GetException(Exception ex)
        {
            if (ex.InnerException == null)
            {
                return ex;
            }
            else
                return GetException(ex.InnerException);
        }
    }
}
