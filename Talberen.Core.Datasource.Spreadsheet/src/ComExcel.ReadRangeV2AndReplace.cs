using System;
using System.Security.AccessControl;
using Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
	public partial class ComExcel : Spreadsheet.Excel, IDisposable
	{
		public object[,] ReadRangeV2(string pstrRange)
		{
			object[,] objReadValues = null;
			// ComRetry Action
			ComRetryAction.Action.Execute(()=> 
			{ 
			   // Value2 returns a 2-D array only for multi-cell ranges; a single cell gives a
			   // scalar, which is wrapped into a 1-based 1x1 array.
			   object objValue = mobjWorkbook.Worksheets[RowSourceName].Range[pstrRange].Value2;
			   objReadValues = objValue as object[,];
			   if (objReadValues == null)
			   {
				   objReadValues = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
				   objReadValues[1, 1] = objValue;
			   }
			});
			return objReadValues;
		}

        public override void ReplaceOnRange(String range, String replaceWhat, String replacement)
        {
			// A retry reruns the whole block, so the Find check and Replace are repeated together.
			ComRetryAction.Action.Execute(() => 
			{ 
				var r = mobjWorkbook.Worksheets[RowSourceName].Range[range];

				var found = r.Find(replaceWhat, Type.Missing, Type.Missing, 2, Type.Missing, false, Type.Missing, Type.Missing);
				// Replace runs only when Find reports a match.
				if (found != null)
				{
					r.Replace(replaceWhat, replacement, 2, 1, false, false, false);
				}
			});
		}
	}
}
