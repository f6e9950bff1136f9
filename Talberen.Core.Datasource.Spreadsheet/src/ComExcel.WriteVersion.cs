/*
 * Writes version text into a free cell of the hidden worksheet through dynamic COM access and
 * reports whether the write succeeded.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Talberen.Core.ClientData.Resources;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        protected override bool WriteVersionInCell(string versionInfo)
        {
            bool status = false;
            // The returned value is appended to the column name as the row part of the cell
            // address; a null or empty result means no free cell, so nothing is written and false
            // is returned.
            string emptyColumnFound = FindEmptyCellForPublish("J");
            if (!string.IsNullOrEmpty(emptyColumnFound))
            {
                int VersionInfoColumnIndex = 10;
                try
                {
                    string columnNameToShow = ConvertNumberToColumnName(VersionInfoColumnIndex);

                    // Access and modify the hidden worksheet
                    dynamic wsHiddenTest = mobjWorkbook.Worksheets[hiddenSheetName];
                    dynamic emptyCell = wsHiddenTest.Range[columnNameToShow + emptyColumnFound];

                    // A cell that disallows editing raises a read-only error naming the workbook,
                    // but the catch below turns this, like any other failure, into a false result.
                    if (emptyCell.AllowEdit == false)
                    {
                        throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ReadOnlyFile"), mobjWorkbook.Name));
                    }

                    emptyCell.Value = versionInfo;
                    emptyCell.WrapText = true;
                    emptyCell.RowHeight = 12;
                    status = true;
                }
                catch (Exception)
                {
                }
            }
            return status;

        }


    }
}
