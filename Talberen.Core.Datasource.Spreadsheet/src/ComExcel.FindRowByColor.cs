/*
 * Scans one column of the RowSourceName worksheet downward through COM and returns the first row
 * whose cell fill colour equals objColorFormat, or -1 if none matches before endRow or a run of
 * blank rows.
 */
using System;

using Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {

		 public override int FindRowNumberWithColorFormat(string pstrColumn, double objColorFormat, int startRow, int endRow, int emptyRowThreshold)
		{
			int returnRow = -1;
			dynamic objRange = null;
			try
			{
				if (startRow < 1)
				{
					startRow = 1;
				}

				int currentEmptyRowCnt = 0;

				// Zero means a default of 50; a negative threshold never equals the counter, so
				// the scan then runs to endRow.
				if (emptyRowThreshold == 0)
				{
					emptyRowThreshold = 50;
				}

				for (int i = startRow; i <= endRow; i++)
				{
					// With threshold 3, three consecutive blank rows end the search before the
					// next row is read.
					if (currentEmptyRowCnt == emptyRowThreshold)
					{
						returnRow = -1;
						break;
					}

					double colorValue = 0;
					ComRetryAction.Action.Execute(() =>
					{
						// The column letters are joined to the row number, so "B" and 7 give "B7".
						objRange = mobjWorkbook.Worksheets[RowSourceName].Range[pstrColumn + i];
						colorValue = Convert.ToDouble(objRange.Interior.Color);
					});

					if (colorValue == objColorFormat)
					{
						returnRow = objRange.Row;
						break;
					}
					else
					{
						double rowCount = 0;
						ComRetryAction.Action.Execute(() =>
						{
							rowCount = excelApp.WorksheetFunction.CountA(objRange.EntireRow,
								Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
								Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
								Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
								Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
								Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
								Type.Missing, Type.Missing, Type.Missing, Type.Missing);
						});

						// CountA counts the non-empty cells in the row; any non-empty row resets
						// the blank run.
						if (rowCount == 0)
						{
							currentEmptyRowCnt++;
						}
						else
						{
							currentEmptyRowCnt = 0;
						}
					}
				}
			}

			finally
			{
				objRange = null;
			}

			return returnRow;
		}

	}
}
