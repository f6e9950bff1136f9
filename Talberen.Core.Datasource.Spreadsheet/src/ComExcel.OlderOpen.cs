/*
 * Opens the workbook through Excel automation and copies its read-only and structure-protection
 * flags onto this object; Open must run before either flag method, which read the stored workbook.
 */
using System;
using System.Reflection;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        private void Open()
        {
            // Missing.Value skips the optional arguments so the password lands in the Password
            // position.
            mobjWorkbook = excelApp.Workbooks.Open(this.DataSourceName, Missing.Value, Missing.Value,
                                                        Missing.Value, this.DataSourcePassword);
        }


        #region IClsExcelAccess_X Members
        private void IsExclReadOnly()
        {
            this.ReadOnly = mobjWorkbook.ReadOnly;
        }

        private void IsShReadOnly()
        {
            this.IsWorkBookStructureProtected = mobjWorkbook.ProtectStructure;
        }
        #endregion
    }
}
