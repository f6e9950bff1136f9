using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.ClientData.Resources;
using Talberen.Core.ClientInterfaces;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Common.Logging;
using FontStyle = Talberen.Core.ClientData.DataSource.FontStyle;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public abstract class Excel : IDataSource
    {
        protected Excel(DataSourceConfig pobjDataSourceConfig)
        {
            ObjDataSourceConfig = pobjDataSourceConfig;
        }

        public bool ReadOnly { get; set; }
        public bool WorksheetProtected { get; set; }
        public bool IsWorkBookStructureProtected { get; set; }

        internal const string hiddenSheetName = "TalberenStudio";

        public virtual  bool IsLogColumn { get; set; }

        public virtual bool CanChangeFormat { get; set; }

        public string DataSourcePassword { get; set; }

        public string DataSourceName { get; set; }

        public virtual string RowSourceName { get; set; }

        public byte[] DataSourceStream { get; set; }

        public DataSourceConfig ObjDataSourceConfig { get; set; }

        public long RecordsToView { get; set; }

        public virtual MSOfficeStructure ObjMSOfficeStructure
        {
            get
            {

                MSOfficeStructure objMSOfficeStructure = new MSOfficeStructure();
                // A new structure object is built on every read, based on the extension of
                // DataSourceName, so changes to the returned object do not persist.
                objMSOfficeStructure = objMSOfficeStructure.GetStructureDataByExtension(DataSourceName);

                return objMSOfficeStructure;
            }
        }

        // Method Definition for Add New rowsource
        public abstract void AddNewRowsource(List<string> rowsourceList);

        /// <summary>
        /// Unprotect the workbook structure
        /// </summary>
        /// <param name="password"></param>
        public abstract void UnprotectWBStructure(string password);


        /// <summary>
        /// Protect the workbook structure.
        /// </summary>
        /// <param name="password"></param>
        public abstract void ProtectWBStructure(string password);


        /// <summary>
        /// Method Definition for CheckExtension
        /// </summary>
        /// <returns></returns>
        public abstract bool CheckExtension();

        /// <summary>
        /// Close the Spreadsheet File
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// Clears the given Excel Range
        /// </summary>
        /// <param name="strColumn"></param>
        /// <param name="strStart"></param>
        /// <param name="strEnd"></param>
        public abstract void ClearRange(string strColumn, string strStart, string strEnd);

        /// <summary>
        /// get the row number based on the value passed
        /// </summary>
        /// <param name="pstrColumn">Column in which to find value.</param>
        /// <param name="strValue">Value to find.</param>
        /// <param name="startRow">Start row.</param>
        /// <returns>
        /// The row number
        /// </returns>
        public abstract int FindRowNumber(string pstrColumn, string strValue, int startRow);

        /// <summary>
        /// Find row number by color
        /// </summary>
        /// <param name="pstrColumn">Column</param>
        /// <param name="objColorFormat">Color</param>
        /// <param name="startRow">Starting Row</param>
        /// <param name="endRow">Ending Row</param>
        /// <param name="emptyRowThreshold">Number of empty rows</param>
        /// <returns></returns>
        public abstract int FindRowNumberWithColorFormat(string pstrColumn, double objColorFormat, int startRow, int endRow , int emptyRowThreshold);

        /// <summary>
        /// Get the row number of an erroneous or unprocessed row.
        /// </summary>
        /// <param name="strColumn">Log Message Column</param>
        /// <param name="startRow">Start row number</param>
        /// <param name="endRow">End row number</param>
        /// <returns>The row number</returns>
        public abstract int FindRowNumberForErrorUnprocessed(string strColumn, int startRow, int endRow, string errorPrefix = "", double objColorFormat = 0, int emptyRowThreshold = 0);

        public abstract List<string> GetRowsources();

        /// <summary>
        /// Method to get the fields defination of the table
        /// </summary>
        /// <param name="strTableName">Table name whose fields information is to be fetched</param>
        /// <returns></returns>
        public abstract DataTable GetTableSchema(string strTableName);

        /// <summary>
        /// Get the Range value in the given range.
        /// </summary>
        /// <params name="row">the row to read</params>
        /// <params name="cell">the cell to read</params>
        /// <returns>returns value.</returns>
        public abstract string GetRangeValue(int row, int cell);

        /// <summary>
        /// Method to launch the application
        /// </summary>
        /// <param name="filename">Path of the application to be launched</param>
        public abstract void LaunchApplication(string filename);

        /// <summary>
        /// Method defination to open the application
        /// </summary>
        public abstract void Open();

        /// <summary>
        /// Read Excel File
        /// </summary>
        /// <param name="pastrColumnList"> List of columns</param>
        /// <returns>Data Table</returns>
        public abstract DataTable Read(List<string> pastrColumnList);

        /// <summary>
        /// Save the excel file
        /// </summary>
        public abstract void Save();

        /// <summary>
        /// Get the Row number having value.
        /// </summary>
        /// <param name="pstrColumn">Log Message Column</param>
        /// <param name="strValue">Value</param>
        /// <param name="StartRow">Start row number</param>
        /// <returns>The row number</returns>
        public abstract int FindRowNumberWithPrefix(string pstrColumn, string strValue, int startRow);

        /// <summary>
        /// Formats the given range with the format properties specified.
        /// </summary>
        /// <param name="strRange">Range to be formatted.</param>
        /// <param name="objFomratInfo">Format Information.</param>
        public abstract void FormatRange(string strRange, FormatInfo objFomratInfo);

        /// <summary>
        /// Validate the excel file
        /// </summary>
        public abstract void Validate();

        /// <summary>
        /// Validate if the given formula can be set in the range.
        /// </summary>
        /// <param name="formulaLocal">formula which needs to be validated, excel local format</param>
        /// <param name="formulaStored">formula which needs to be validated, excel stored format</param>
        /// <param name="strRange">range in which formula needs to be validated</param>
        /// <returns></returns>
        public abstract bool ValidateFormula(string formulaLocal, string formulaStored, string strRange);

        /// <summary>
        /// Evaluate the formula in the range specified and return the value.
        /// </summary>
        /// <param name="currentRow">Row where the formula is required to be set.</param>
        /// <param name="startRow">start row of the data.</param>
        /// <param name="evaluateColumn">Column where the formula needs to be set.</param>
        /// <param name="formulaLocal">Formula to be evaluated, excel local format.</param>
        /// <param name="formulaStored">Formula to be evaluated, excel stored format.</param>
        /// <param name="isCellBased">True if the formula mapped to Cell type field.</param>
        /// <returns>Probable values for the provided Formula.</returns>
        public abstract string EvaluateFormula(int currentRow, int startRow, string evaluateColumn, string formulaLocal, string formulaStored, bool isCellBased);

        /// <summary>
        /// Clear the contents of the range.
        /// </summary>
        /// <param name="strRange">Range to be cleared.</param>
        public abstract void ClearContent(string strRange);

        /// <summary>
        /// Clear all range empty all formats, add formats and add names.
        /// </summary>
        public abstract void ClearAllRange();

       /// <summary>
       /// Format the string value.
       /// </summary>
       /// <param name="strRange">Range to be formatted.</param>
       /// <param name="strValues">Strings to be formatted.</param>
       /// <param name="objFomratInfo">Format Information.</param>
        public abstract void Write<T>(string strRange, T[,] strValues, FormatInfo objFomratInfo);

        /// <summary>
        /// Write a single cell in the excel 
        /// </summary>
        /// <param name="cell">cell address</param>
        /// <param name="value">Value to be written</param>
        /// <param name="objFomratInfo">Format Info</param>
        public abstract void Write(string cell, string value, FormatInfo objFomratInfo);
       
        /// <summary>
        /// Format the string value.
        /// </summary>
        /// <param name="strRange">Range to be formatted.</param>
        /// <param name="strValues">Strings to be formatted.</param>
        public abstract void Write<T>(string strRange, T[,] strValues);

        /// <summary>
        /// Write a single cell in the excel 
        /// </summary>
        /// <param name="cell">cell address</param>
        /// <param name="value">Value to be written</param>
        public abstract void Write(string cell, string value);

        /// <summary>
        /// Write a hyperlink in the cell
        /// </summary>
        /// <param name="cell">cell address</param>
        /// <param name="value">Value to be written</param>
        public abstract void WriteHyperlink(string cell, string value);

        /// <summary>
        /// Get the string from a given range.
        /// </summary>
        /// <param name="pstrCellAddress">Cell Address to be read.</param>
        /// <param name="readcache">Whether to read cache.</param>
        /// <param name="fieldtypes"> Field Type.</param>
        /// <returns>Value of given cell</returns>
        public abstract string Read(string pstrCellAddress, bool readcache = false, string fieldtypes = "String");

        /// <summary>
        /// Checks if the given color is exist for the range.
        /// </summary>
        /// <param name="pstrCellAddress">Range Address to be read.</param>
        /// <param name="color">Color to be compared.</param>
        /// <returns>True if the range color is true.</returns>
        public abstract bool IsColorExist(string pstrCellAddress, double color);

        /// <summary>
        /// Get the row number from the excel where specified number of cells are empty from specified column onwards
        /// </summary>
        /// <param name="pstrColumn">List of columns to be checked for column wide empty cells</param>
        /// <param name="emptyRowCount">How many rows to be considered empty, default is 1</param>
        /// <param name="startRow">From which row to be considered, default is 1</param>
        /// <returns>Row index</returns>
        public abstract int FindEmptyRowNumber(List<string> pstrColumn, int emptyRowCount = 1, int startRow = 1);

        // Method Definition fot UpdatMasterXml
        protected abstract void UpdateMasterXml(XElement scriptDetails);

        /// <summary>
        /// Checked for already existing titles
        /// </summary>
        /// <param name="templateStructure"></param>
        /// <returns></returns>
        protected abstract bool IsScriptNameUnique(PublishTemplateStructure templateStructure);

        /// <summary>
        /// Whether the range has any cells merged or not
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public abstract bool MergeCellExist(string range);

        /// <summary>
        /// Write the specified string in the passed cell as a cell comment
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="pstrComment"></param>
        public abstract void WriteValueasComment(string cell, string pstrComment);
        
        /// <summary>
        /// Read a range using single call
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public abstract object[,] ReadRange(string range);

        public abstract UsedRangeInfo GetUsedRange();

        /// <summary>
        /// Read the specified column ranges 
        /// </summary>
        /// <param name="listRange"></param>
        /// <param name="readPattern"></param>
        /// <returns></returns>
        public abstract List<CustomColumnProperties> ReadRange(List<CustomColumnProperties> listRange, ReadPattern readPattern);

        /// <summary>
        /// Write the specified formula in the cell after processing it wrt excel environment(local and stored)
        /// </summary>
        /// <param name="formulaLocal"></param>
        /// <param name="formulaStored"></param>
        /// <param name="range"></param>
        /// <param name="cellFormat"></param>
        public abstract void WriteFormula(string formulaLocal, string formulaStored, string range, string cellFormat);

        
        /// <summary>
        /// Returns the formula text of the range if the active cell is in a range, if the active cell
        /// is not in the range it gets extended relative to the range and returns the formula text
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public abstract string GetNextRowFormula(string range);
        
        /// <summary>
        /// Returns the selected cell in excel
        /// </summary>
        /// <returns></returns>
        public abstract Dictionary<string, string> GetSelectedCellAttributes();

        /// <summary>
        /// Does the find and replace of the specified string with the replacement within the specified range and additional arguments
        /// </summary>
        /// <param name="rangeAddress"></param>
        /// <param name="replaceWhat"></param>
        /// <param name="replacement"></param>
        public abstract void ReplaceOnRange(string rangeAddress, string replaceWhat, string replacement);

        public static string ConvertNumberToColumnName(int intColumnNumber)
        {
            TalberenLogger.Instance.LogDebug("Getting string name of Excel column");
            // Zero or a negative number skips the loop and returns an empty string, so callers get
            // no column name rather than an exception.
            int dividend = intColumnNumber;
            string columnName = String.Empty;

            // Bijective base-26 with no zero digit: subtracting 1 before the modulo maps 1..26 to
            // 'A'..'Z', and subtracting the remainder before dividing carries correctly into the
            // next letter. Example: 28 gives modulo 1 and letter "B", then (28 - 1) / 26 = 1 gives
            // "A", so the result is "AB". 26 gives "Z", not "A@".
            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                // Letters are built right to left, so each new letter is prepended, not appended.
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }
        /// <summary>
        /// Gets the default format for Header in Excel.
        /// </summary>
        /// <returns>FormatInfo object.</returns>
        public static FormatInfo GetFormatForHeader()
        {
            FormatInfo objFormatInfo = new FormatInfo();
            // Light blue background with bold black Tahoma text, wrapped, as the default header
            // style.
            objFormatInfo.BackgroundColor = Color.FromArgb(153, 204, 255);
            objFormatInfo.CellFontStyle = FontStyle.Bold;
            objFormatInfo.FontSize = 8.43;
            objFormatInfo.ForgroundColor = Color.FromArgb(0, 0, 0);
            objFormatInfo.FontName = "Tahoma";
            objFormatInfo.WrapText = true;
            return objFormatInfo;
        }

        #region Static Functions

        /// <summary>
        /// Get Color from hex string, works with HTML color codes
        /// </summary>
        /// <param name="pstrColor">Color in hex string.</param>
        /// <returns>Equvalent Color.</returns>
        public static Color GetColorFromHex(string pstrColor)
        {
            // The string is parsed as hex after removing any '#'. Color.FromArgb(int) takes the
            // alpha from the top byte, so a code of six digits or fewer, such as "#99CCFF", is made
            // fully opaque. An invalid hex string throws FormatException.
            string hexText = pstrColor.Replace("#", string.Empty);
            int hexValue = int.Parse(hexText, NumberStyles.HexNumber);
            return hexText.Length <= 6 ? Color.FromArgb(255, Color.FromArgb(hexValue)) : Color.FromArgb(hexValue);
        }

        #endregion

        #region Methods

        public bool PublishDataVersionInfo(string versionInfo)
        {
            // Every exception from adding the sheet or writing the version is swallowed, so
            // callers see only a false result and no error detail.
            bool publishStatus = false;
            try
            {
                // The metadata sheet must exist before the version can be written into it.
                AddNewSheet();
                publishStatus = WriteVersionInCell(versionInfo);
            }

            catch (Exception)
            {
            }

            return publishStatus;
        }


        protected abstract bool WriteVersionInCell(string versionInfo);

        /// <summary>
        /// Publishes a template structure to the spreadsheet.
        /// </summary>
        /// <param name="templateDetails">A collection of SAP template details.</param>
        /// <param name="submitTemplate">A value indicating whether this template is being submitted to the repository, or is already there.</param>
        /// <returns> True for success and False for failure.</returns>
        public bool PublishTemplate(PublishTemplateStructure templateDetails, bool submitTemplate = true)
        {
            bool publishStatus = false;
            // Implementations decide what "unique" means. A duplicate script name throws before
            // anything is written to the workbook, so a rejected publish leaves the workbook
            // unchanged.
            bool isScriptNameUnique = IsScriptNameUnique(templateDetails);

            if (!isScriptNameUnique)
                throw new Exception(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager , "IDM_DestinationAlreadyExists"));

            // Once the uniqueness check above has passed, this condition is always true, so the
            // else branch is never reached from this path.
            if (!submitTemplate || templateDetails.OverWriteSheet || isScriptNameUnique)
            {
                try
                {
                    // The metadata sheet is added before any script is written, because
                    // WriteFileOnCell and UpdateMasterXml write into it.
                    AddNewSheet();
                    // Implementations return the start cell at index 0 and the split length at
                    // index 1. The MultiScriptInfo branch also reads a sheet name from index 2, so
                    // the array must have at least three entries there.
                    var startCellSplitLength = WriteFileOnCell(templateDetails);
                    // LinkChainInfo takes precedence: if it has entries, MultiScriptInfo is
                    // ignored even when it is also set.
                    if (templateDetails.LinkChainInfo != null && templateDetails.LinkChainInfo.Count > 0)
                    {
                        XElement linkInfo = new XElement("ChainInfo");
                        foreach (var item in templateDetails.LinkChainInfo)
                        {
                            // Each chained script is published as a standalone template that
                            // inherits the parent's file, sheet and lock settings. Its own link
                            // and multi lists are set to null so that writing it does not recurse.
                            PublishTemplateStructure objTemplateStructure = new PublishTemplateStructure();
                            objTemplateStructure.ExcelFileName = templateDetails.ExcelFileName;
                            objTemplateStructure.FileType = templateDetails.FileType;
                            objTemplateStructure.LinkChainInfo = null;
                            objTemplateStructure.MultiScriptInfo = null;
                            objTemplateStructure.OverWriteHeader = templateDetails.OverWriteHeader;
                            objTemplateStructure.ScriptDoc = item.Value;
                            objTemplateStructure.ScriptPublishName = item.Key;
                            objTemplateStructure.SheetLock = templateDetails.SheetLock;
                            objTemplateStructure.SheetName = templateDetails.SheetName;
                            var itemStartCellSplitLength = WriteFileOnCell(objTemplateStructure);
                            linkInfo.Add(new XElement("ChainLink", new XAttribute("Name", item.Key),
                                new XAttribute("ScriptType", templateDetails.FileType),
                                                new XAttribute("SAPScriptType", templateDetails.ScriptTypeInfo[item.Key]),
                                                new XAttribute("ID", item.Value.Root.Attribute("FileGuid") != null ? item.Value.Root.Attribute("FileGuid").Value : Guid.NewGuid().ToString()),
                                                new XAttribute("StartCell", itemStartCellSplitLength[0]),
                                                new XAttribute("SplitLength", itemStartCellSplitLength[1])));
                        }
                        // The parent's master entry is recorded only after all linked scripts are
                        // written, so its ChainInfo carries the start cell and split length of
                        // each one.
                        AddItemToMasterXDoc(templateDetails, startCellSplitLength[0], startCellSplitLength[1], linkInfo);
                    }
                    else if (templateDetails.MultiScriptInfo != null && templateDetails.MultiScriptInfo.Any())
                    {
                        XElement multiInfo = new XElement("MultiInfo");
                        foreach (var item in templateDetails.MultiScriptInfo)
                        {
                            PublishTemplateStructure objTemplateStructure = new PublishTemplateStructure();
                            objTemplateStructure.ExcelFileName = templateDetails.ExcelFileName;
                            objTemplateStructure.FileType = templateDetails.FileType;
                            objTemplateStructure.LinkChainInfo = null;
                            objTemplateStructure.MultiScriptInfo = null;
                            objTemplateStructure.OverWriteHeader = templateDetails.OverWriteHeader;
                            objTemplateStructure.ScriptDoc = item.Value;
                            objTemplateStructure.ScriptPublishName = item.Key;
                            objTemplateStructure.SheetLock = templateDetails.SheetLock;
                            objTemplateStructure.SheetName = templateDetails.SheetName;
                            var itemStartCellSplitLength = WriteFileOnCell(objTemplateStructure);

                            multiInfo.Add(new XElement("MultiLink",
                                new XAttribute("Name", item.Key),
                                new XAttribute("ScriptType", templateDetails.FileType),
                                            new XAttribute("ID", item.Value.Root.Attribute("FileGuid") != null ? item.Value.Root.Attribute("FileGuid").Value : Guid.NewGuid().ToString()),
                                                new XAttribute("SheetName", itemStartCellSplitLength[2]),
                                                new XAttribute("LockSheet", templateDetails.SheetLock),
                                                new XAttribute("StartCell", itemStartCellSplitLength[0]),
                                                new XAttribute("SplitLength", itemStartCellSplitLength[1])));
                        }
                        AddItemToMasterXDoc(templateDetails, startCellSplitLength[0], startCellSplitLength[1], null, multiInfo);
                    }
                    else
                    {
                        AddItemToMasterXDoc(templateDetails, startCellSplitLength[0], startCellSplitLength[1], null);
                    }

                    publishStatus = true;
                }
                catch
                {
                    publishStatus = false;
                }
            }
            else
            {
                throw new Exception(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_DestinationAlreadyExists"));
            }

            return publishStatus;
        }
        protected abstract string[] WriteFileOnCell(PublishTemplateStructure templateDetails);

        private void AddItemToMasterXDoc(PublishTemplateStructure templateDetails, string startcell, string splitLength, XElement linkInfo, XElement multiInfo = null)
        {
            // Empty link and multi elements are still written when null is passed, so readers of
            // the master XML always find both LinkedScriptInfo and MultiScriptInfo nodes.
            XElement scriptDetails = new XElement("ScriptInfo",
                                        new XAttribute("StartCell", startcell),
                                        new XAttribute("SplitLength", splitLength),
                                        new XAttribute("RepositoryID", templateDetails.RepositoryID),
                                        new XElement("Name", templateDetails.ScriptPublishName),
                                        new XElement("FileType", templateDetails.FileType),
                                        new XElement("SheetName", templateDetails.SheetName),
                                        new XElement("ScriptName", templateDetails.ScriptName),
                                        new XElement("LockSheet", templateDetails.SheetLock),
                                        new XElement("LinkedScriptInfo", linkInfo),
                                        new XElement("LibraryId", templateDetails.LibraryId),
                                        new XElement("MultiScriptInfo", multiInfo),
                                        new XElement("ServerscriptPath", templateDetails.ServerscriptLocation),
                                        new XElement("ScriptVersionTag", templateDetails.ScriptVersion),
                                        new XElement("DataTemplateVersionTag", templateDetails.DataTemplateVersion),
                                        new XElement("ServerFileGuid", templateDetails.ServerFileGuid),
                                        new XElement("SolutionType", templateDetails.SolutionType)
                                        );

            UpdateMasterXml(scriptDetails);
        }

        protected XElement GetPublishXDoc(PublishTemplateStructure templateDetails)
        {
            XElement scriptInfo = new XElement("ScriptInfo",
                                        new XElement("ScriptDoc", templateDetails.ScriptDoc != null ? templateDetails.ScriptDoc.ToString() : null),
                                        new XElement("SheetName", templateDetails.SheetName),
                                        new XElement("ScriptName", templateDetails.ScriptName),
                                        new XElement("LockSheet", templateDetails.SheetLock),
                                        new XElement("OverWriteHeaders", templateDetails.OverWriteHeader),
                                        new XElement("ServerscriptPath", templateDetails.ServerscriptLocation)
                                        );
            return scriptInfo;
        }

        protected object ProcessCustomProperties(CustomColumnProperties columnProperties)
        {
            TalberenLogger.Instance.LogDebug("Entering");
            TalberenLogger.Instance.LogDebug("Name Range: " + columnProperties.Name);
            object oValue = null;
            // Required columns and null values are not converted, so null is returned for them.
            if (!(columnProperties.Required) && (columnProperties.Value != null))
            {
                if (columnProperties.DataType == ColumnDataType.Date)
                {
                    DateTime dtm;
                    // The result of TryParse is ignored. A value that cannot be parsed leaves
                    // DateTime.MinValue, which is then passed to ToLocalTime.
                    DateTime.TryParse(Convert.ToString(columnProperties.Value), out dtm);
                    // A parsed value without a time zone has Kind Unspecified. ToLocalTime treats
                    // it as UTC and shifts it by the local offset.
                    oValue = dtm.ToLocalTime();
                }
                else if (columnProperties.DataType == ColumnDataType.Integer || columnProperties.DataType == ColumnDataType.Decimal)
                {
                    // Invariant culture means a '.' decimal separator is expected. A value that is
                    // not numeric throws here instead of returning null.
                    oValue = Convert.ToDecimal(columnProperties.Value, CultureInfo.InvariantCulture);
                }
                else if (columnProperties.DataType == ColumnDataType.Boolean)
                {
                    // Only the text "1", after trimming, means true. "true", "yes" and every other
                    // value give false.
                    oValue = Convert.ToString(columnProperties.Value).Trim() == "1" ? true : false;
                }
                else
                {
                    oValue = columnProperties.Value;
                }
                // "Exiting" is logged only when a conversion happened. The early path logs no exit
                // line.
                TalberenLogger.Instance.LogDebug("Exiting");
            }
            return oValue;
        }

        /// <summary>
        /// Gets a value indicating whether or not the specified rowsource already exists in the Excel datasource or not.
        /// </summary>
        /// <param name="pstrRowSource">Name of the sheet to look for.</param>
        /// <returns>True if it exists; false if not.</returns>
        public bool RowsourceExists(string pstrRowSource)
        {
            TalberenLogger.Instance.LogDebug("Check if current workbook containf sheet: " + pstrRowSource);

            bool rowsourceExists = false;
            // The names are compared after trimming and ignoring case, so " Sheet1" matches
            // "sheet1". MlstRowSources must be set, and pstrRowSource must not be null, or this
            // throws.
            rowsourceExists = (from rowSource in MlstRowSources where rowSource.Trim().Equals(pstrRowSource.Trim(), StringComparison.OrdinalIgnoreCase) select true).Count() > 0;

            return rowsourceExists;
        }

        /// <summary>
        /// Returns the type of the SQL Server; always unknown for a spreadsheet.
        /// </summary>
        /// <returns></returns>
        public SqlServerTypeEnum GetSqlServerType()
        {
            return SqlServerTypeEnum.NONE;
        }

        #endregion

        public List<string> MlstRowSources { get; set; }

        public string ConnectionString { get; set; }

        #region API NOT SUPPORTED
        /// <summary>
        /// This method is not applicable for Spreadsheet
        /// </summary>
        /// <returns></returns>
        public List<string> GetDataSources()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method is not applicable for Spreadsheet
        /// </summary>
        /// <param name="rowsource"></param>
        /// <param name="strKey"></param>
        public void AddNewDataTable(DataTable rowsource, string strKey)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Checks whether the column name is valid for the workbook format.
        /// </summary>
        /// <param name="pstrColumnName"></param>
        /// <returns></returns>
        public bool ColumnExist(string pstrColumnName)
        {
            int intColumnNo = 0;
            int i = 0;
            // The name is upper-cased with the invariant culture, so lower-case input is accepted
            // and culture-specific casing rules do not change the letters. A null name stays null
            // and is rejected as empty below.
            pstrColumnName = pstrColumnName?.ToUpper(CultureInfo.InvariantCulture);

            try
            {
                if (string.IsNullOrEmpty(pstrColumnName))
                    return false;

                for (int j = pstrColumnName.Length - 1; j >= 0; j--)
                {
                    // Any character other than a letter, including a digit, means this is not a
                    // pure column name.
                    if (pstrColumnName[j] < 'A' || pstrColumnName[j] > 'Z')
                        return false;

                    // Same right-to-left base-26 sum as CellExist, with 'A' as 1. Example: "XFD"
                    // gives 4 + 6 * 26 + 24 * 676 = 16384, the last valid column in the newer
                    // formats.
                    intColumnNo += Convert.ToInt32((pstrColumnName[j] - 64) * Math.Pow(26, i));
                    i++;
                }

                // The column limit depends only on the extension of DataSourceName: 256 for ".xls"
                // and 16384 otherwise. A very long run of letters can overflow Convert.ToInt32;
                // the exception is logged and false is returned.
                if (DataSourceName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                {
                    if (intColumnNo <= 256)
                        return true;

                }
                else
                {
                    if (intColumnNo <= 16384)
                        return true;
                }
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogWarning(ex.Message, ex);
            }

            return false;

        }

        public bool CellExist(string pstrFieldname)
        {
            int intColumnNo = 0;
            int intRowNo = 0;
            int i = 0;
            pstrFieldname = pstrFieldname?.ToUpper(CultureInfo.InvariantCulture);
            try
            {
                if (string.IsNullOrEmpty(pstrFieldname))
                    return false;

                for (int j = pstrFieldname.Length - 1; j >= 0; j--)
                {
                    // Only 'A'-'Z' and '0'-'9' are accepted; '@' and '[' bound the letters and '/'
                    // and ':' bound the digits. Any other character, including '$' in absolute
                    // references such as "$A$1", makes the address invalid.
                    if ((pstrFieldname[j] > '@' && pstrFieldname[j] < '[') || (pstrFieldname[j] > '/' && pstrFieldname[j] < ':'))
                    {
                        if (pstrFieldname[j] > '/' && pstrFieldname[j] < ':')
                        {
                            // The scan runs from the right, so digits must all come before any
                            // letter is met. A digit found after a letter has been counted means
                            // the address has the form "A1B" and is rejected.
                            if (i > 0)
                                return false;

                            // Each digit overwrites this index, so after the loop it holds the
                            // position of the leftmost digit, where the row number starts.
                            // Example: for "AB12" it ends at 2, and Substring(2) gives "12".
                            intRowNo = j;
                        }
                        else
                        {
                            // The column letters are summed as base-26 digits, with the rightmost
                            // letter at power 0. Example: "AB" gives 2 * 1 + 1 * 26 = 28.
                            intColumnNo += Convert.ToInt32((pstrFieldname[j] - 64) * Math.Pow(26, i));
                            i++;
                        }
                    }
                    else
                        return false;
                }

                // An index of 0 means either that there are no digits at all or that the first
                // character is a digit. In both cases there is no column part, so the address is
                // rejected.
                if (intRowNo == 0 || intColumnNo == 0)
                    return false;
                // The row is parsed as Int64 so that a long run of digits can still be compared
                // with the limit. A row longer than Int64 can hold throws here and is reported as
                // invalid by the catch below.
                var iRowNo = Convert.ToInt64(pstrFieldname.Substring(intRowNo));

                // ".xls" is the legacy format, limited to 256 columns (IV) and 65536 rows. Every
                // other extension is checked against 16384 columns (XFD) and 1048576 rows. A name
                // that only looks like ".xls" but has a longer extension, such as ".xlsx", does
                // not match EndsWith and takes the larger limits.
                if (DataSourceName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                {
                    if (intColumnNo <= 256 && intColumnNo > 0 && iRowNo <= 65536 && iRowNo > 0)
                        return true;

                }
                else
                {
                    if (intColumnNo <= 16384 && intColumnNo > 0 && iRowNo <= 1048576 && iRowNo > 0)
                        return true;
                }
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogWarning(ex.Message, ex);
            }

            return false;

        }

        public DataTable ReadRange(List<string> pastrColumnList, string strTabName, string strKey, string strValue,
                                   string strValueType)
        {
            throw new NotSupportedException();
        }

        public DataTable GetTableFieldsDetail(string strTableName)
        {
            return null;
        }

        /// <summary>
        /// This method is not applicable for Excel.
        /// </summary>
        /// <param name="objTable"></param>
        /// <param name="strOperationType"></param>
        public void UpdateTable(DataTable objTable, string strOperationType)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Set excel functions based on retrieved low-level formula from excel formula bar
        /// </summary>
        /// <param name="formula">Low level formula from Excel</param>
        /// <returns>Formula with Excel functions</returns>
        public virtual string GetExcelStoredFormula(string formula)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Scroll Excel Work Book View and Log View
        /// </summary>
        /// <param name="cellDetails">wb cell details as json</param>
        /// <param name="logColumnDetails">log cell detail as json</param>
        public abstract void ScrollExcel(string cellDetails, string logColumnDetails);

        /// <summary>
        /// Reset excel view by scrolling to top of the view
        /// </summary>
        /// <param name="resetVerticalScrollBar">Reset vertical scroll bar</param>
        /// <param name="resetHorizontalScrollBar">Reset horizontal scroll bar</param>
        public abstract void ResetExcelScrollPositions(bool resetVerticalScrollBar, bool resetHorizontalScrollBar);

        /// <summary>
        /// Check if there are no rows in a filtered spreadsheet
        /// </summary>
        /// <param name="range">Excel range for ex B:B</param>
        /// <returns>true if empty</returns>
        public abstract bool CheckEmptyRange(string range);

        public virtual void DeleteWorkBookCustomProperty(string propertyName)
        {
        }

        /// <summary>
        /// Scrolls the view to displays the active cell
        /// </summary>
        /// <param name="pstrRowSource"></param>
        public abstract void ChangeActiveRowsource(string pstrRowSource);

        public abstract int FindRowNumberEmpty(string pstrColumn, int startRow, int endrow);

        /// <summary>
        /// Reading a particular range of data
        /// </summary>
        /// <param name="pstrRange"></param>
        /// <returns></returns>
        public abstract object[,] ReadRangeV1(string pstrRange);

        public abstract string GetRangeFormattingInfo(int rowOffset, int colOffset);

        public abstract object EvaluateSumIf(string range1, string range2, string conditiononrange2);
      
        /// <summary>
        /// Copy the value and format from source cell to destination cell
        /// </summary>
        /// <param name="sourcecell">range address</param>
        /// <param name="destinationcell">range address</param>
        public abstract void CopyRangeSourceDestination(string sourcecell, string destinationcell, bool clearsource, bool copyformats);

        public abstract void CopyRangeSourceDestination(string sourceRange, string destinationRange);



        /// <summary>
        /// Validate example in FILE and Script before Execute
        /// </summary>
        /// <param name="lstSelectedCells"></param>
        public abstract void Insert(List<string> lstSelectedCells);

        /// <summary>
        /// Returns the number of used rows in the sheet, in this case, Sum of Example rows among all selected example columns
        /// </summary>
        /// <param name="strMappedValue"></param>
        /// <param name="startRow"></param>
        /// <returns></returns>
        public abstract int GetUsedRows(List<string> strMappedValue, int startRow);

        /// <summary>
        /// Adds a new sheet to the excel and saves it
        /// </summary>
        public abstract void AddNewSheet();

        public abstract bool EvaluateFormulaByCustomNames(string formula, Dictionary<string, string> fields);

        /// <summary>
        /// Verify if the hidden sheet exists in the workbook.
        /// </summary>
        /// <returns></returns>
        public abstract bool EmbeddedSheetExists();

    }

    #region Enums

    /// <summary>
    /// Enumeration for Datasource types.
    /// </summary>
    public enum DataSourceType
    {
        ComExcel = 0,
        SpreadSheet = 1,
        Access = 2,
        SQL = 3,
        SharePointList = 4,
        Text = 5,
        XML = 6,
        GoogleSpreadsheetOnline = 7,
        CustomComExcel=8
    }

    public enum XLVersion
    {
        None = 0,
        XL2000 = 9,
        XL2002 = 10,
        XL2003 = 11,
        XL2007 = 12,
        XL2010 = 14,
        XL2013 = 15,
        XL2016 = 16,
    }

    #endregion
}
