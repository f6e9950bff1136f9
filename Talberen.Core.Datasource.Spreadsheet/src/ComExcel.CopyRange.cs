using System;

using Microsoft.Win32;
using Talberen.Core.ClientUtility.ComRetry;
using Talberen.Core.ClientUtility;

namespace Talberen.Core.Datasource.Spreadsheet
{  
    public partial class ComExcel : Excel, IDisposable
    {
        #region " Core/Override Methods/Props "

        /// <summary>
        /// Copies a range's value to another range on the row sheet. When copyformats is set,
        /// formatting is carried across before the value. When clearsource is set, the source loses
        /// both contents and formats afterwards.
        /// </summary>
        public override void CopyRangeSourceDestination(string sourcecell, string destinationcell, bool clearsource, bool copyformats)
        {
            dynamic destinationrange = null;

            dynamic sourcerange = null;
            //Retry the statement if the statement fails due to an com busy exception
            ComRetryAction.Action.Execute(() =>
            {
                sourcerange = mobjWorkbook.Worksheets[RowSourceName].Range[sourcecell];
            });

            //Retry the statement if the statement fails due to an com busy exception
            ComRetryAction.Action.Execute(() =>
            {
                destinationrange = mobjWorkbook.Worksheets[RowSourceName].Range[destinationcell];
            });

            if (copyformats)
            {
                var fi = ReadFormat(sourcecell);
                try
                {
                    // Old formats are cleared so that only the source's formatting remains. A
                    // failure here is ignored so the value copy still goes ahead.
                    destinationrange.ClearFormats();
                }
                catch
                {
                }
                FormatRange(destinationcell, fi);
            }

            // Assigning Value carries values only, never formulas or formats. Unlike the range
            // lookups, this step is not retried.
            destinationrange.Value = sourcerange.Value;

            if (clearsource)
            {
                //Retry the statement if the statement fails due to an com busy exception
                ComRetryAction.Action.Execute(() =>
                {
                    sourcerange.ClearContents();
                    sourcerange.ClearFormats();
                });
            }
        }

        #endregion
    }
}
