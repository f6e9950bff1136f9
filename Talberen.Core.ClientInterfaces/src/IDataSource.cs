/*
 * Contract for a data source that is opened, validated, read and written by cell or range address
 * strings, grouped into named row sources, then saved and closed. Beside cell-level work it offers
 * table-level calls (schemas, field details, DataTable reads and updates), row searches by value,
 * prefix, color or emptiness, and controls for worksheet protection and Excel scrolling.
 */
using System.Collections.Generic;
using System.Data;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.DataSource;

namespace Talberen.Core.ClientInterfaces
{
    public interface IDataSource
    {
        bool IsLogColumn { get; set; }

        bool CanChangeFormat { get; set; }

        string DataSourceName { get; set; }

        string RowSourceName { get; set; }

        string DataSourcePassword { get; set; }

        bool ReadOnly { get; set; }

        bool WorksheetProtected { get; set; }

        bool IsWorkBookStructureProtected { get; set; }

        long RecordsToView { get; set; }

        DataSourceConfig ObjDataSourceConfig { get; set; }

        byte[] DataSourceStream { get; set; }

        void Open();

        bool CheckExtension();

        void Validate();

        List<string> GetRowsources();

        SqlServerTypeEnum GetSqlServerType();

        /// <summary>
        /// Reads one cell as text; readcache defaults to false and fieldtypes to "String", so most
        /// callers pass only the address.
        /// </summary>
        string Read(string pstrCellAddress, bool readcache = false, string fieldtypes = "String");

        DataTable Read(List<string> pastrColumnList);

        void ClearContent(string strRange);

        void ClearAllRange();

        void Write(string cell, string value);

        void Write(string cell, string value, FormatInfo objFomratInfo);

        /// <summary>
        /// Generic writes take a rectangular T[,] block for the whole range; the overload with
        /// FormatInfo also applies formatting.
        /// </summary>
        void Write<T>(string strRange, T[,] strValues);

        void Write<T>(string strRange, T[,] strValues, FormatInfo objFomratInfo);

        void FormatRange(string strRange, FormatInfo objFomratInfo);

        void ClearRange(string strColumn, string startRow, string strEndRow);

        DataTable GetTableSchema(string strTableName);

        void Close();

        void Save();

        bool RowsourceExists(string pstrRowSource);

        void LaunchApplication(string filename);

        void AddNewRowsource(List<string> rowsourceList);

        void ChangeActiveRowsource(string pstrRowSource);

        void AddNewDataTable(DataTable rowsource, string primaryKey);

        int FindRowNumber(string strColumn, string strValue, int startRow);

        /// <summary>
        /// The color is passed as a double, and the search runs between startRow and endRow with an
        /// empty-row threshold.
        /// </summary>
        int FindRowNumberWithColorFormat(string pstrColumn, double objColorFormat, int startRow, int endRow, int emptyRowThreshold);

        int FindRowNumberWithPrefix(string pstrColumn, string strValue, int startRow);

        /// <summary>
        /// Prefix, color and threshold are optional, defaulting to an empty string, 0 and 0.
        /// </summary>
        int FindRowNumberForErrorUnprocessed(string strColumn, int startRow, int endRow, string errorPrefix = "", double objColorFormat = 0, int emptyRowThreshold = 0);

        /// <summary>
        /// By default this looks for a single empty row across the listed columns, starting from
        /// row 1.
        /// </summary>
        int FindEmptyRowNumber(List<string> pstrColumn, int noOfEmptyRows = 1, int startRow = 1);

        void UpdateTable(DataTable objTable, string strOperationType);

        DataTable ReadRange(List<string> pastrColumnList, string strTabName, string strKey, string strValue, string strValueType);

        /// <summary>
        /// Unlike the filtered DataTable overload above, this returns the raw cell values of one
        /// address as an object[,].
        /// </summary>
        object[,] ReadRange(string range);

        DataTable GetTableFieldsDetail(string strTableName);

        Dictionary<string, string> GetSelectedCellAttributes();

        void ReplaceOnRange(string rangeAddress, string replaceWhat, string replacement);

        void ScrollExcel(string cellDetails, string logColumnDetails);

        void ResetExcelScrollPositions(bool resetVerticalScrollBar, bool resetHorizontalScrollBar);

        string GetNextRowFormula(string range);

        bool CheckEmptyRange(string range);

        bool MergeCellExist(string range);

        List<string> GetDataSources();

        void AddNewSheet();
    }
}
