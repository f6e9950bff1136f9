using System;
using System.Data;
using SpreadsheetGear;
using Talberen.Core.ClientData.Resources;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class SpreadSheetGear : Excel
    {
        /// <summary>
        /// Returns an empty table whose columns are the header cells (first used row) of the sheet.
        /// </summary>
        public override DataTable GetTableSchema(string strTableName)
        {
            try
            {
                GetWorkbookLock();
                IWorksheet worksheet = mobjWorkbook.Worksheets[strTableName];
                if (worksheet == null)
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), strTableName));
                }
                IRange usedRange = worksheet.UsedRange;
                DataTable schema = new DataTable(strTableName);
                for (int col = 0; col < usedRange.ColumnCount; col++)
                {
                    schema.Columns.Add(usedRange[0, col].Text, typeof(string));
                }
                return schema;
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// The workbook is held in memory with no application window, so only the name is recorded.
        /// </summary>
        public override void LaunchApplication(string filename)
        {
            DataSourceName = filename;
        }

        /// <summary>
        /// Writes the version text into column J of the first free row of the hidden sheet.
        /// Returns false when no row is free or the cell cannot be edited.
        /// </summary>
        protected override bool WriteVersionInCell(string versionInfo)
        {
            string emptyRowFound = FindEmptyCellForPublish("J");
            if (string.IsNullOrEmpty(emptyRowFound))
            {
                return false;
            }
            try
            {
                GetWorkbookLock();
                IRange emptyCell = mobjWorkbook.Worksheets[hiddenSheetName].Range["J" + emptyRowFound];
                if (!emptyCell.AllowEdit)
                {
                    return false;
                }
                emptyCell.Value = versionInfo;
                emptyCell.WrapText = true;
                emptyCell.RowHeight = 12;
                return true;
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }
    }
}
