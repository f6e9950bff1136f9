/*
 * Reads, validates, writes and saves cell data in the SpreadSheetGear workbook held in the shared
 * field mobjWorkbook, working on the worksheet named by RowSourceName. Most members that touch
 * that workbook wrap the access in GetWorkbookLock and ReleaseWorkbookLock inside try/finally, and
 * most fail early with a DataSourceException when the sheet is missing. Save either puts the saved
 * bytes into DataSourceStream or writes the file. For a file that was already open, it takes a
 * stream before saving and passes it to a restore step afterwards. RestoreCustomXMLParts uses the
 * Open XML SDK to copy property and custom XML parts from such a stream back into the file. Both
 * ValidateFormula overloads test a formula by evaluating it, and if that gives null, by writing it
 * into a temporary cell.
 */
using DocumentFormat.OpenXml.Packaging;
using System;
using System.Collections.Generic;

using System.Linq;
using System.Text;
using System.Data;
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.Resources;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using System.IO;
using DocumentFormat.OpenXml.Spreadsheet;
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class SpreadSheetGear : Excel
    {
        /// <summary>
        /// Returns the actual CultureInfo object which is used by spreadsheetgear at the time of running 
        /// </summary>
        /// <returns></returns>
        private System.Globalization.CultureInfo RunLaterServerFetchCultureInfo()
        {
            // Builds a culture from the XML text in spreadSheetCulture. The Name attribute picks
            // the base culture, and optional DateTimeFormat, NumberFormat and TextInfo elements
            // override its date/time patterns, its decimal and group separators, and its list
            // separator. With no XML text it returns a writable copy of the invariant culture.
            // Every exception is swallowed: if the failure comes before the culture is created the
            // caller gets null, and if it comes after, the caller gets a partly customised
            // culture.
            System.Globalization.CultureInfo runLaterFileSourceCulture = null;
            Common.Logging.TalberenLogger.Instance.LogDebug("Spreadsheet Culture: " + spreadSheetCulture);
            try
            {
                System.Globalization.DateTimeFormatInfo objDTFI =null;
                System.Globalization.NumberFormatInfo objNFI = null;
                string name = string.Empty;

                //Only if Spreadsheet culture is defined in the workbook
                if(!string.IsNullOrEmpty(spreadSheetCulture)){
                     // Parse throws on malformed XML, and a missing Name attribute makes the next
                     // line throw. Both cases end in the silent catch with a null result.
                     System.Xml.Linq.XElement objCulture = System.Xml.Linq.XElement.Parse(spreadSheetCulture);
                    name = objCulture.Attribute("Name").Value;
                    System.Xml.Linq.XElement dtFI = objCulture.Element("DateTimeFormat");
                    if (dtFI != null)
                    {
                        // A new DateTimeFormatInfo starts from invariant values, so only the four
                        // patterns come from the XML. Month names, day names and all other date
                        // settings stay invariant rather than those of the named culture. Each of
                        // the four child elements must exist, or the access throws.
                        objDTFI = new System.Globalization.DateTimeFormatInfo();
                        objDTFI.ShortDatePattern = dtFI.Element("ShortDatePattern").Value;
                        objDTFI.LongDatePattern = dtFI.Element("LongDatePattern").Value;
                        objDTFI.LongTimePattern = dtFI.Element("LongTimePattern").Value;
                        objDTFI.ShortTimePattern = dtFI.Element("ShortTimePattern").Value;
                    }
                    System.Xml.Linq.XElement nfi = objCulture.Element("NumberFormat");
                    Common.Logging.TalberenLogger.Instance.LogDebug("NumberFormat: " + nfi);
                    if (nfi != null)
                    {
                        // A new NumberFormatInfo is also invariant apart from the two separators
                        // set here. Once assigned, it replaces the named culture's currency,
                        // percent and sign settings too. For example, Name "de-DE" with "," and
                        // "." keeps those separators but takes invariant currency settings.
                        objNFI = new System.Globalization.NumberFormatInfo();
                        objNFI.NumberDecimalSeparator = nfi.Element("NumberDecimalSeparator").Value;
                        objNFI.NumberGroupSeparator = nfi.Element("NumberGroupSeparator").Value;
                    }
                    // The culture is created only after both format objects are built, and then
                    // they replace its own. An unknown culture name throws here, which gives a
                    // null result.
                    runLaterFileSourceCulture = new System.Globalization.CultureInfo(name);
                    if (objDTFI != null)
                    {
                        runLaterFileSourceCulture.DateTimeFormat = objDTFI;
                    }
                    if (objNFI != null)
                    {
                        runLaterFileSourceCulture.NumberFormat = objNFI;
                    }
                    System.Xml.Linq.XElement txtInfo = objCulture.Element("TextInfo");
                    Common.Logging.TalberenLogger.Instance.LogDebug("TextInfo: " + txtInfo);
                    if (txtInfo != null)
                    {
                        // The list separator is set on the new culture's own TextInfo. It is
                        // writable because the culture was built with new and is not read-only.
                        runLaterFileSourceCulture.TextInfo.ListSeparator = txtInfo.Element("ListSeparator").Value;

                    }
                }
                //Invariant culture Other parameter 
                else
                {
                    // CultureInfo.InvariantCulture itself is read-only, so a new culture is built
                    // from its empty name to give callers an instance they can change.
                    runLaterFileSourceCulture = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.InvariantCulture.Name);
                    Common.Logging.TalberenLogger.Instance.LogDebug("Culture Info Invariant ");
                }
            }
            catch
            {

            }
            return runLaterFileSourceCulture;
        }

        /// <summary>
        /// Read range of cells
        /// </summary>
        /// <param name="pastrColumnList"> List of cell addresses </param>
        /// <returns>Data Read in Datatable</returns>
        public override DataTable Read(List<string> pastrColumnList)
        {
            // Returns a one-row DataTable with one string column per distinct address in
            // pastrColumnList, each filled with the text ReadCell gives for that cell. For ["A1",
            // "B2"], the table has columns A1 and B2 and a single row.
            try
            {
                // The lock is taken inside try, so ReleaseWorkbookLock in finally runs on every
                // path, including the DataSourceException for a missing sheet. The other workbook
                // readers and writers below follow the same pattern.
                GetWorkbookLock();
                if (mobjWorkbook.Worksheets[RowSourceName] == null)
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), this.RowSourceName));

                }
                using (DataTable dt = new DataTable())
                {
                    DataRow dr;
                    //Ensure all the columns are created properly
                    dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    // Columns.Contains skips repeated addresses, so ["A1", "A1"] gives one column.
                    // The read loop below then reads A1 twice into the same field.
                    foreach (String lstr in pastrColumnList)
                    {
                        if (!dt.Columns.Contains(lstr))
                        {
                            Common.Logging.TalberenLogger.Instance.LogDebug("Reading cell address:" + lstr);
                            dt.Columns.Add(lstr);
                        }
                    }

                    // Rows.Add with no arguments appends and returns an empty row, which the loop
                    // below fills cell by cell.
                    dr = dt.Rows.Add();
                    foreach (String lstr in pastrColumnList)
                    {
                        dr[lstr] = this.ReadCell(lstr);
                        Common.Logging.TalberenLogger.Instance.LogDebug("Reading cell address" + lstr + " Value is" + dr[lstr]);
                    }
                    return dt;
                }
            }
            finally
            {
                ReleaseWorkbookLock();
            }

        }

        ///<summary>
        /// Read the given cell 
        /// </summary>
        /// <param name="pstrCellAddress">cell address string value </param>
        /// <returns>string value </returns>
        public override string Read(string pstrCellAddress, bool readcahe = false, string fieldtype = "String")
        {
            // Returns the text ReadCell gives for one address, after checking under the workbook
            // lock that the RowSourceName sheet exists.
            try
            {
                GetWorkbookLock();
                Common.Logging.TalberenLogger.Instance.LogDebug("Reading cell address:" + pstrCellAddress);
                string lstrValue = string.Empty;
                if (mobjWorkbook.Worksheets[RowSourceName] == null)
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), this.RowSourceName));

                }
                Common.Logging.TalberenLogger.Instance.LogDebug("Reading cell address:" + pstrCellAddress);
                lstrValue = this.ReadCell(pstrCellAddress);
                return lstrValue;
            }
            finally
            {

                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Check whether a cell has a specific interior color
        /// </summary>
        /// <param name="pstrCellAddress"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public override bool IsColorExist(string pstrCellAddress, double color)
        {
            bool colorExistFlag = false;
            try
            {
                GetWorkbookLock();
                Common.Logging.TalberenLogger.Instance.LogDebug("Reading cell address:" + pstrCellAddress);
                // The colour arrives as an OLE colour number in a double and is truncated to int.
                // FromOle reads it as 0x00BBGGRR, so 255 is red and 0xFF0000 is blue.
                System.Drawing.Color selectedColor = System.Drawing.ColorTranslator.FromOle((int)color);
                // Reads the interior (fill) colour of the cell at pstrCellAddress on the
                // RowSourceName sheet.
                int formattingColor = this.mobjWorkbook.Worksheets[RowSourceName].Range[pstrCellAddress].Interior.Color.ToArgb();

                // The comparison uses whole ARGB integers, so alpha counts too. FromOle gives full
                // alpha, so a match needs the fill to report full alpha and exactly the same RGB.
                if (selectedColor.ToArgb() == formattingColor)
                {
                    colorExistFlag = true;
                }
                return colorExistFlag;
            }
            finally
            {

                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Read a range of cells and Return 2D object Array
        /// </summary>
        /// <param name="pstrRange"></param>
        /// <returns></returns>

        public override object[,] ReadRangeV1(string pstrRange)
        {
            // Returns exactly what ReadRange returns for the same address.
            return ReadRange(pstrRange);
        }

        /// <summary>
        /// Returns a range's values as a zero-based 2D array in row/column order. For "A1:B3" the
        /// result is 3 by 2, and [0,0] holds A1.
        /// </summary>
        public override object[,] ReadRange(string range)
        {
            try
            {
                GetWorkbookLock();
                object rangeValues = null;
                object[,] retValues = null;

                if (mobjWorkbook.Worksheets[RowSourceName] == null)
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), this.RowSourceName));

                }
                // A null, empty or whitespace address selects the sheet's used range instead.
                if (!string.IsNullOrWhiteSpace(range))
                {
                    rangeValues = mobjWorkbook.Worksheets[RowSourceName].Range[range].Value;
                }
                else
                {
                    rangeValues = mobjWorkbook.Worksheets[RowSourceName].UsedRange.Value;
                }
                // Value is an object[,] only for multi-cell ranges. A single cell such as "C5"
                // gives a scalar, which is wrapped in a 1x1 array so callers can index [0,0]. An
                // empty single cell gives a null value, and the method returns null.
                retValues = rangeValues as object[,];

                if (retValues == null && rangeValues != null)
                {
                    retValues = new object[1, 1] { { rangeValues } };
                }
                return retValues;
            }
            finally
            {

                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Maps the number format of one cell to a type name: "Date", "DateTime", "int", "Decimal"
        /// or "String(max)". The offsets are zero-based row and column indexes into the sheet, so
        /// (0, 0) is A1.
        /// </summary>
        public override string GetRangeFormattingInfo(int rowOffset, int colOffset)
        {
            string lstrValue = string.Empty;
            try
            {
                GetWorkbookLock();
                if (mobjWorkbook.Worksheets[RowSourceName] == null)
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), this.RowSourceName));
                }

                switch (mobjWorkbook.Worksheets[RowSourceName].Range[rowOffset, colOffset].Columns.NumberFormatType)
                {
                    case SpreadsheetGear.NumberFormatType.Date:
                        lstrValue = "Date";
                        break;
                    case SpreadsheetGear.NumberFormatType.DateTime:
                        lstrValue = "DateTime";
                        break;
                    // General and Text both map to "String(max)", so a General cell holding a
                    // number is reported as text.
                    case SpreadsheetGear.NumberFormatType.General:
                    case SpreadsheetGear.NumberFormatType.Text:
                        lstrValue = "String(max)";
                        break;
                    case SpreadsheetGear.NumberFormatType.Number:
                        // Number cells are classed by the value's invariant-culture text: a "."
                        // means Decimal, otherwise int.
                        // An empty numeric-formatted cell has a null Value, which gives empty text
                        // and is reported as int.
                        string decValue = Convert.ToString(mobjWorkbook.Worksheets[RowSourceName].Range[rowOffset, colOffset].Value, System.Globalization.CultureInfo.InvariantCulture);
                        // For example, 12.5 gives "12.5" and so "Decimal", while a stored 12.0
                        // gives "12" and so "int".
                        if (decValue.Contains("."))
                            lstrValue = "Decimal";
                        else
                            lstrValue = "int";

                        break;
                    // Every other format type, such as percent, currency or time, also falls back
                    // to "String(max)".
                    default:
                        lstrValue = "String(max)";
                        break;
                }
            }
            finally
            {

                ReleaseWorkbookLock();
            }

            return lstrValue;
        }

        /// <summary>
        /// Returns the used range's values and its column count in one UsedRangeInfo. Both are read
        /// under a single lock, so they describe the same state of the sheet.
        /// </summary>
        public override UsedRangeInfo GetUsedRange()
        {
            try
            {
                GetWorkbookLock();
                UsedRangeInfo usedRange = new UsedRangeInfo();
                object rangeValues = null;
                int colCount = 0;
                if (mobjWorkbook.Worksheets[RowSourceName] == null)
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), this.RowSourceName));

                }
                rangeValues = mobjWorkbook.Worksheets[RowSourceName].UsedRange.Value;
                // The column count comes from the same used range as the values, so it matches
                // their width.
                colCount = mobjWorkbook.Worksheets[RowSourceName].UsedRange.ColumnCount;
                object[,] usedRangeValues = rangeValues as object[,];
                // As in ReadRange, a single used cell's scalar is wrapped in a 1x1 array, and a
                // null value leaves UsedRangeValues null.
                if (usedRangeValues == null && rangeValues != null)
                {
                    usedRangeValues = new object[1, 1] { { rangeValues } };
                }
                usedRange.ColumnCount = colCount;
                usedRange.UsedRangeValues = usedRangeValues;
                return usedRange;

            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Read defined names by name 
        /// </summary>
        /// <param name="listRange"></param>
        /// <param name="readPattern"></param>
        /// <returns></returns>
        public override List<CustomColumnProperties> ReadRange(List<CustomColumnProperties> listRange, ReadPattern readPattern)
        {
            // Sets each item's Value from the defined name matching its Name and returns the same
            // list, changed in place. Items with no matching name, or whose read throws, get their
            // value from ProcessCustomProperties instead, so one failing item does not stop the
            // others.
            try
            {

                Talberen.Common.Logging.TalberenLogger.
                            Instance.LogDebug("Entering", string.Empty);
                GetWorkbookLock();
                if (mobjWorkbook.Worksheets[RowSourceName] == null)
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), this.RowSourceName));

                }
                foreach (CustomColumnProperties lobjRange in listRange)
                {
                    try
                    {
                        SpreadsheetGear.IRange customRange = null;
                        // A name scoped to the RowSourceName sheet wins over a workbook-level name
                        // with the same text. When a name exists at both levels, the sheet's range
                        // is read.
                        if (mobjWorkbook.Worksheets[RowSourceName].Names[lobjRange.Name] != null)
                        {
                            customRange = mobjWorkbook.Worksheets[RowSourceName].Names[lobjRange.Name].RefersToRange;
                        }
                        else if (mobjWorkbook.Names[lobjRange.Name] != null)
                        {
                            customRange = mobjWorkbook.Names[lobjRange.Name].RefersToRange;
                        }
                        else
                        {
                            lobjRange.Value = ProcessCustomProperties(lobjRange);
                            continue;
                        }

                        // SaveCell reads and ExcelObject columns take the raw Value, which is a 2D
                        // array for a multi-cell name. All other reads take the displayed Text, so
                        // 0.5 formatted as a percentage comes back as "50%".
                        if (readPattern == ReadPattern.SaveCell || lobjRange.DataType == ColumnDataType.ExcelObject)
                        {
                            lobjRange.Value = customRange.Value;
                        }
                        else
                        {
                            lobjRange.Value = customRange.Text;
                        }
                    }
                    catch(Exception ex)
                    {
                        // This also covers a name that does not refer to a range. The exception is
                        // only logged at debug level, and the loop moves on to the next item.
                        lobjRange.Value = ProcessCustomProperties(lobjRange);
                        Common.Logging.TalberenLogger.Instance.LogDebug(ex, string.Empty);
                    }
                }

                Talberen.Common.Logging.TalberenLogger.
                            Instance.LogDebug("Exiting", string.Empty);
                return listRange;
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }
        /// <summary>
        /// Replace with given cell addresses
        /// </summary>
        /// <param name="rangeAddress"></param>
        /// <param name="replaceWhat"></param>
        /// <param name="replacement"></param>
        public override void ReplaceOnRange(string rangeAddress, string replaceWhat, string replacement)
        {
            try
            {

                GetWorkbookLock();
                // Replaces every occurrence of replaceWhat within each cell's content
                // (LookAt.Part), scanning row by row. The final false turns off case matching, so
                // replacing "ab" with "x" turns "CABin" into "Cxin".
                mobjWorkbook.Worksheets[RowSourceName].Range[rangeAddress].Replace(replaceWhat, replacement, SpreadsheetGear.LookAt.Part, SpreadsheetGear.SearchOrder.ByRows, false);
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        public override void ResetExcelScrollPositions(bool resetVerticalScrollBar, bool resetHorizontalScrollBar)
        {

        }

        /// <summary>
        /// Saves the data by either writing to the underlying memory stream or to a physical file
        /// </summary>
        public override void Save()
        {
            // The whole save holds the workbook lock. ReleaseLockOnDataFile runs before any write,
            // and GetLockOnDataFile runs in finally, so the two pair up on every path, including
            // the early returns and the thrown DataSourceException.
            try
            {
                GetWorkbookLock();

                ReleaseLockOnDataFile();
                // Workbooks opened from a stream, or configured with SavePhysicalFileInMemory, are
                // not written to disk here. Their saved bytes replace DataSourceStream.
                if (isOpenedFromStream || ObjDataSourceConfig.SavePhysicalFileInMemory)
                {
                    TalberenLogger.Instance.LogDebug("Save excel workbook: " + mobjWorkbook.FullName);

                    // The format follows the extension of FullName. ".xls" saves the binary Excel
                    // 97-2003 format (Excel8), ".xlsm" keeps macros, and every other name, ".xlsx"
                    // included, is saved as a plain Open XML workbook.
                    if (mobjWorkbook.FullName.EndsWith(".xls", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.DataSourceStream = this.mobjWorkbook.SaveToMemory(SpreadsheetGear.FileFormat.Excel8);
                    }
                    else if (mobjWorkbook.FullName.EndsWith(".xlsm", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.DataSourceStream = this.mobjWorkbook.SaveToMemory(SpreadsheetGear.FileFormat.OpenXMLWorkbookMacroEnabled);
                    }
                    else
                    {
                        this.DataSourceStream = this.mobjWorkbook.SaveToMemory(SpreadsheetGear.FileFormat.OpenXMLWorkbook);
                    }
                }
                else
                {
                    TalberenLogger.Instance.LogDebug("Save excel workbook: " + mobjWorkbook.FullName);
                    System.IO.MemoryStream mem = null;
                    // For a workbook that is already open, the stream is obtained before
                    // mobjWorkbook.Save writes the file and is handed to
                    // RestoreCustomXMLPartsOnSave afterwards. The two steps must stay in that
                    // order.
                    if (alreadyOpen)
                    {
                        // DF 984640: find the custom XML parts of the original file  
                        mem = GetSourceDocumentMemoryStream();
                    }
                    if (alreadyOpen)
                    {
                        // The workbook is saved in place under its current name and format, then
                        // the restore runs and the method returns. The finally block still handles
                        // both locks.
                        this.mobjWorkbook.Save();
                        // DF 984640: restore custom properties of original xlsx
                        RestoreCustomXMLPartsOnSave(mem);
                        return;
                    }
                    //call save as even when file is readonly since datasource layer is managed by window service layer   
                    else
                    {
                        // A workbook that was not already open is written with SaveAs under its
                        // own FullName. The format is chosen by extension, as in the stream
                        // branch.
                        if (mobjWorkbook.FullName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                        {
                            this.mobjWorkbook.SaveAs(this.mobjWorkbook.FullName, SpreadsheetGear.FileFormat.Excel8);
                        }
                        else if (mobjWorkbook.FullName.EndsWith(".xlsm", StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.mobjWorkbook.SaveAs(this.mobjWorkbook.FullName, SpreadsheetGear.FileFormat.OpenXMLWorkbookMacroEnabled);
                        }
                        else
                        {
                            this.mobjWorkbook.SaveAs(this.mobjWorkbook.FullName, SpreadsheetGear.FileFormat.OpenXMLWorkbook);
                        }

                        return;
                    }
                }

            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError(ex.Message, ex);
                string errMsg = string.Empty;
                // The original exception is logged before this point, and the DataSourceException
                // thrown carries only its message. An access-denied error uses the publish-failed
                // text; every other error uses the save-failed text.
                if (ex is UnauthorizedAccessException)
                {

                    errMsg = string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_DataFilePublishFailed"), ex.Message);
                }
                else
                {
                    errMsg = string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_DataFileSaveFailed"), ex.Message);
                }

                throw new DataSourceException(errMsg);
            }

            finally
            {
                // The workbook lock is released before the data file lock is taken back.
                ReleaseWorkbookLock();
                GetLockOnDataFile();
            }
        }

        /// <summary>
        /// Determines whether the workbook has any custom XML parts
        /// </summary>
        /// <returns></returns>
        public bool CheckForCustomXMLParts()
        {
            // Opens the file at DataSourceName read-only as a zip archive and returns true as soon
            // as one entry sits directly in a folder named customXML, compared without case. For
            // "customXml/item1.xml" the directory is "customXml", so the result is true;
            // "xl/workbook.xml" gives "xl" and is skipped.
            try
            {
                using (FileStream zipToOpen = new FileStream(this.DataSourceName, FileMode.Open, FileAccess.Read))
                {
                    using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(zipToOpen,
                            System.IO.Compression.ZipArchiveMode.Read))
                    {
                        foreach (System.IO.Compression.ZipArchiveEntry entry in archive.Entries)
                        {
                            try
                            {
                                string entryDirectory = Path.GetDirectoryName(entry.FullName);

                                if (entryDirectory.Equals("customXML", StringComparison.OrdinalIgnoreCase))
                                {
                                    return true;
                                }
                            }

                            catch
                            {
                            }
                        }
                    }
                }

            }
            catch
            {

            }
            // Reached when no entry matches, and also when the file cannot be opened or is not a
            // zip archive, because those errors are swallowed. A .xls file therefore reports
            // false.
            return false;
        }

        /// <summary>
        /// Restores any custom XML parts saved before making the changes.
        /// </summary>
        /// <param name="sourceDocumentMemoryStream">Memory Stream containing the custom XML parts of the file being saved</param>
        /// copy of custom xml parts in the original before opening the file to modify it for the datasource
        public void RestoreCustomXMLParts(MemoryStream sourceDocumentMemoryStream)
        {
            // Copies metadata from the package in sourceDocumentMemoryStream into the file at
            // DataSourceName. This covers per-sheet custom property parts and their
            // CustomProperties entries, the core, extended and custom document property parts, and
            // the workbook's custom XML parts with their properties parts. The target is opened
            // for editing, and because the Open XML SDK saves on dispose by default, the changes
            // are written when the inner using block ends. Any failure is logged and rethrown.
            try
            {
                // The source package is opened read-only, so nothing is written back into the
                // memory stream.
                using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(sourceDocumentMemoryStream, false))
                {
                    using (SpreadsheetDocument spreadsheetDocumentOriginal = SpreadsheetDocument.Open(this.DataSourceName, true))
                    {
                        foreach (WorksheetPart worksheetPartOriginal in spreadsheetDocument.WorkbookPart.WorksheetParts)
                        {
                            // Sheets are paired by the relationship id the workbook uses to refer
                            // to them, so a source sheet is matched to whichever target sheet has
                            // the same id.
                            string relationshipID = spreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPartOriginal);
                            // When the target has no part under the same id, worksheetPart is null
                            // and the next use throws; the outer catch then logs and rethrows the
                            // error, which stops the whole restore.
                            WorksheetPart worksheetPart = spreadsheetDocumentOriginal.WorkbookPart.GetPartById(relationshipID) as WorksheetPart;

                            // Each source custom property part becomes a new part on the target
                            // sheet. For each such part, every CustomProperties element of the
                            // source sheet is appended again, with its properties pointing at that
                            // part's new id. With two parts and one element of three properties,
                            // the target sheet gains two elements and six properties.
                            foreach (CustomPropertyPart customPropertyPartOriginal in worksheetPartOriginal.CustomPropertyParts)
                            {
                                // Copy the custom property part.
                                CustomPropertyPart customPropertyPart = worksheetPart.AddCustomPropertyPart(
                                CustomPropertyPartType.Spreadsheet);
                                string customPropertyPartId = worksheetPart.GetIdOfPart(customPropertyPart);

                                // FeedData copies the source part's bytes unchanged into the new
                                // part.
                                using (System.IO.Stream partStream = customPropertyPartOriginal.GetStream())
                                {
                                    customPropertyPart.FeedData(partStream);
                                }
                                foreach (CustomProperties customProperties in worksheetPartOriginal.Worksheet.Elements<CustomProperties>())
                                {
                                    CustomProperties customPropertiesNew = worksheetPart.Worksheet.AppendChild(new CustomProperties());
                                    foreach (CustomProperty customProperty in customProperties.Elements<CustomProperty>())
                                    {
                                        CustomProperty customPropertyNew = customPropertiesNew.AppendChild(new CustomProperty());
                                        customPropertyNew.Id = customPropertyPartId;
                                        customPropertyNew.Name = customProperty.Name;
                                    }
                                }
                            }
                        }

                        // Save corefile properties part
                        if (spreadsheetDocument.CoreFilePropertiesPart != null)
                        {
                            // The document property parts are copied as text: the source part is
                            // read to the end and written into a part on the target through a
                            // stream opened with FileMode.Create, which discards earlier content.
                            DocumentFormat.OpenXml.Packaging.CoreFilePropertiesPart corePart = spreadsheetDocumentOriginal.AddCoreFilePropertiesPart();

                            using (StreamReader streamReader = new StreamReader(spreadsheetDocument.CoreFilePropertiesPart.GetStream()))
                            {
                                string data = streamReader.ReadToEnd();
                                // CurrentEncoding is read after ReadToEnd, once the reader has
                                // detected a byte order mark or fallen back to UTF-8, so the copy
                                // is written in that same encoding.
                                Encoding encoding = streamReader.CurrentEncoding;

                                using (StreamWriter writer = new StreamWriter(corePart.GetStream(FileMode.Create), encoding))
                                {
                                    writer.Write(data);
                                }
                            }

                        }

                        // Extended properties are copied the same way, only when the source has
                        // them.
                        if (spreadsheetDocument.ExtendedFilePropertiesPart != null)
                        {
                            // Save extended file properties part
                            DocumentFormat.OpenXml.Packaging.ExtendedFilePropertiesPart extendFilePart = spreadsheetDocumentOriginal.AddExtendedFilePropertiesPart();

                            using (StreamReader streamReader = new StreamReader(spreadsheetDocument.ExtendedFilePropertiesPart.GetStream()))
                            {
                                string data = streamReader.ReadToEnd();
                                Encoding encoding = streamReader.CurrentEncoding;

                                using (StreamWriter writer = new StreamWriter(extendFilePart.GetStream(FileMode.Create), encoding))
                                {
                                    writer.Write(data);
                                }
                            }

                        }

                        // Custom document properties are copied likewise, only when the source has
                        // them.
                        if (spreadsheetDocument.CustomFilePropertiesPart != null)
                        {
                            // Save custom file properties part
                            DocumentFormat.OpenXml.Packaging.CustomFilePropertiesPart customPart = spreadsheetDocumentOriginal.AddCustomFilePropertiesPart();

                            using (StreamReader streamReader = new StreamReader(spreadsheetDocument.CustomFilePropertiesPart.GetStream()))
                            {
                                string data = streamReader.ReadToEnd();
                                Encoding encoding = streamReader.CurrentEncoding;

                                using (StreamWriter writer = new StreamWriter(customPart.GetStream(FileMode.Create), encoding))
                                {
                                    writer.Write(data);
                                }
                            }

                        }

                        // Enumerate parts in the open document.
                        IEnumerable<CustomXmlPart> CustomXmlPartListInFile = spreadsheetDocument.WorkbookPart.CustomXmlParts;

                        // Every custom XML part is added again rather than matched, so restoring
                        // into a file that already holds them leaves duplicates. Each one is
                        // expected to have a properties part; a missing one throws and ends the
                        // restore with the error logged and rethrown.
                        foreach (CustomXmlPart customXmlPart in CustomXmlPartListInFile)
                        {
                            // New custom XML parts are added under the target's workbook part,
                            // each with its content copied as text in the source encoding.
                            WorkbookPart workbookPartClone = spreadsheetDocumentOriginal.WorkbookPart;
                            CustomXmlPart customXmlPartClone = workbookPartClone.AddCustomXmlPart(CustomXmlPartType.CustomXml);

                            // Copy the content of the custom XML part.
                            using (StreamReader streamReader = new StreamReader(customXmlPart.GetStream()))
                            {
                                string data = streamReader.ReadToEnd();
                                Encoding encoding = streamReader.CurrentEncoding;

                                using (StreamWriter writer = new StreamWriter(customXmlPartClone.GetStream(FileMode.Create), encoding))
                                {
                                    writer.Write(data);
                                }
                            }

                            // Add custom part properties.
                            CustomXmlPropertiesPart customXmlPropertiesPartClone =
                                customXmlPartClone.AddNewPart<CustomXmlPropertiesPart>();
                            // The properties part is copied the same way into a new
                            // CustomXmlPropertiesPart attached to the cloned part.
                            using (StreamReader streamReader = new StreamReader(customXmlPart.CustomXmlPropertiesPart.GetStream()))
                            {
                                string data = streamReader.ReadToEnd();
                                Encoding encoding = streamReader.CurrentEncoding;

                                using (StreamWriter writer = new StreamWriter(customXmlPropertiesPartClone.GetStream(FileMode.Create), encoding))
                                {
                                    writer.Write(data);
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // The bare throw rethrows the same exception, so callers still see its original
                // type and stack trace.
                TalberenLogger.Instance.LogError(ex.Message, ex);
                throw;
            }
        }

        public override void ScrollExcel(string cellDetails, string logColumnDetails)
        {

        }

        public override void Validate()
        {
            this.ValidateObjects();
        }

        public bool ValidateFormula(string formulaLocal, string formulaStored)
        {
            // Checks a formula on a new scratch workbook created with the invariant culture, so
            // separators follow invariant rules, for example "=ROUND(1.5,0)". The scratch
            // workbook's own set is locked, not the shared one.
            SpreadsheetGear.IWorkbook wb = SpreadsheetGear.Factory.GetWorkbook(System.Globalization.CultureInfo.InvariantCulture);
            SpreadsheetGear.IWorksheet ws = null;
            try
            {
                //lock the complete workbook
                wb.WorkbookSet.GetLock();
                

                // Uses the first sheet, adding one if the workbook has none, so EvaluateValue
                // always has a sheet to run on.
                if (wb.Worksheets.Count > 0)
                {
                    ws = wb.Worksheets[0];
                }
                else
                {
                    ws = wb.Worksheets.Add();
                }

                string formula = string.Empty;
                // A stored formula takes precedence and is converted by GetSSGFormula. The local
                // text is used only when nothing is stored.
                if (string.IsNullOrEmpty(formulaStored))
                {
                    formula = formulaLocal;
                }
                else
                {
                    formula = GetSSGFormula(formulaStored);
                }
                bool isValidFormula = true;
                // Text without a leading "=" is invalid at once, so "SUM(1,2)" fails even though
                // it would evaluate.
                if (!formula.StartsWith("=", StringComparison.OrdinalIgnoreCase))
                {
                    isValidFormula = false;
                    //No need of further checking since already we got invalid formula;
                }
                else
                {
                    // A lone "=" is invalid. Otherwise the "=" is stripped and the rest is
                    // evaluated, so "=SUM(1,2)" evaluates "SUM(1,2)" to 3 and stays valid.
                    if (formula.Length > 1)
                    {
                        formula = formula.Substring(1);
                        //Formula validity is checked with the value ..Since there is no other APIs are available to check the formula validity
                        object v = ws.EvaluateValue(formula);
                        // A null result is not taken as a verdict. Instead, the formula is written
                        // into a temporary cell and judged by the type of value it produces.
                        if (v == null)
                        {
                            string columnName;
                            // The temporary cell's address depends on the office version: versions
                            // starting with 12, 14 or 15 use "XFD" followed by RowCount, and all
                            // others use "IV" followed by ColumnCount.
                            if (!this.ObjMSOfficeStructure.Version.ToString().StartsWith("12", StringComparison.OrdinalIgnoreCase)
                                && !this.ObjMSOfficeStructure.Version.ToString().StartsWith("14", StringComparison.OrdinalIgnoreCase)
                                && !this.ObjMSOfficeStructure.Version.ToString().StartsWith("15", StringComparison.OrdinalIgnoreCase))
                                columnName = "IV" + this.ObjMSOfficeStructure.ColumnCount.ToString();
                            else
                                columnName = "XFD" + this.ObjMSOfficeStructure.RowCount.ToString();
                            try
                            {
                                //use temporary cell and check for value
                                ws.Cells[columnName].Formula = "=" + formula;
                                // An error value in the cell, or an exception while setting the
                                // formula, marks the formula invalid.
                                if (ws.Cells[columnName].ValueType.Equals(SpreadsheetGear.ValueType.Error))
                                {
                                    isValidFormula = false;
                                }
                            }
                            catch
                            {
                                isValidFormula = false;
                            }
                        }

                        else if (v is SpreadsheetGear.ValueError && ((SpreadsheetGear.ValueError)v).Equals(SpreadsheetGear.ValueError.Name))
                        {
                            // Only the #NAME? error makes the formula invalid. Other error values
                            // leave it valid, so "=1/0" passes.
                            isValidFormula = false;
                        }

                    }
                    else
                    {
                        isValidFormula = false;
                    }
                }


                return isValidFormula;
            }
            finally
            {
                //free the lock
                wb.WorkbookSet.ReleaseLock();

            }
        }

        /// <summary>
        /// Validation formula on a given range
        /// </summary>
        /// <param name="formulaLocal"></param>
        /// <param name="formulaStored"></param>
        /// <param name="strRange"></param>
        /// <returns></returns>
        public override bool ValidateFormula(string formulaLocal, string formulaStored, string strRange)
        {
            // Runs the same checks as the two-argument overload, but against the open workbook's
            // RowSourceName sheet when there is one, so that file's names and references resolve.
            // Without an open workbook, it uses a scratch workbook in the current culture rather
            // than the invariant one, so decimal and list separators follow the thread culture.
            bool isValidFormula = true;
            try
            {
                SpreadsheetGear.IWorkbook wb = null;
                SpreadsheetGear.IWorksheet ws = null;
                //if there is an open workbook, use it for formula validation as well, lock it
                if (this.mobjWorkbook != null)
                {
                    wb = this.mobjWorkbook;
                    // The shared mobjWorkbookSet field is assigned before GetWorkbookLock is
                    // called. In the scratch branch below, it is replaced with the new workbook's
                    // set.
                    this.mobjWorkbookSet = wb.WorkbookSet;
                    GetWorkbookLock();
                    ws = this.mobjWorkbook.Worksheets[this.RowSourceName];
                }
                else
                {
                    wb = SpreadsheetGear.Factory.GetWorkbook(System.Globalization.CultureInfo.CurrentCulture);
                    this.mobjWorkbookSet = wb.WorkbookSet;
                    GetWorkbookLock();
                    if (wb.Worksheets.Count > 0)
                    {
                        ws = wb.Worksheets[0];
                    }
                    else
                    {
                        ws = wb.Worksheets.Add();
                    }
                }

                string formula = string.Empty;

                if (string.IsNullOrEmpty(formulaStored))
                {
                    formula = formulaLocal;
                }
                else
                {
                    formula = GetSSGFormula(formulaStored);
                }

                if (!formula.StartsWith("=", StringComparison.OrdinalIgnoreCase))
                {
                    isValidFormula = false;
                    //No need of further checking since already we got invalid formula;
                }
                else
                {
                    if (formula.Length > 1)
                    {
                        //Remove '=' symbol before checking validity of formula
                        formula = formula.Substring(1);
                        //Formula validity is checked with the value ..Since there is no other APIs are available to check the formula validity
                        object v = ws.EvaluateValue(formula);
                        if (v == null)
                        {
                            string columnName;
                            if (!this.ObjMSOfficeStructure.Version.ToString().StartsWith("12", StringComparison.OrdinalIgnoreCase)
                                && !this.ObjMSOfficeStructure.Version.ToString().StartsWith("14", StringComparison.OrdinalIgnoreCase)
                                && !this.ObjMSOfficeStructure.Version.ToString().StartsWith("15", StringComparison.OrdinalIgnoreCase))
                                columnName = "IV" + this.ObjMSOfficeStructure.ColumnCount.ToString();
                            else
                                columnName = "XFD" + this.ObjMSOfficeStructure.RowCount.ToString();
                            // The cell's earlier formula is recorded only after the test formula
                            // has been set. The finally block therefore puts it back only when
                            // that assignment succeeded, so the open workbook's temporary cell
                            // keeps its own formula.
                            string previousFormula = null;
                            try
                            {
                                //use temporary cell and check for value
                                string currentFormula = ws.Cells[columnName].Formula;
                                ws.Cells[columnName].Formula = "=" + formula;
                                previousFormula = currentFormula;
                                if (ws.Cells[columnName].ValueType.Equals(SpreadsheetGear.ValueType.Error))
                                {
                                    isValidFormula = false;
                                }
                            }
                            catch
                            {
                                isValidFormula = false;
                            }
                            finally
                            {
                                if (previousFormula != null)
                                {
                                    ws.Cells[columnName].Formula = previousFormula;
                                }
                            }
                        }
                        else if (v is SpreadsheetGear.ValueError && ((SpreadsheetGear.ValueError)v).Equals(SpreadsheetGear.ValueError.Name))
                        {
                            isValidFormula = false;
                        }

                    }
                    else
                    {
                        isValidFormula = false;
                    }
                }


            }
            finally
            {
                //free the lock
                ReleaseWorkbookLock();
            }
            return isValidFormula;
        }
       
        /// <summary>
        /// Normalises date values with ModifyDate, formats the range, then writes the values, so
        /// formatting is applied before the values land.
        /// </summary>
        public override void Write<T>(string strRange, T[,] strValues, Talberen.Core.ClientData.DataSource.FormatInfo objFomratInfo)
        {
            //Make sure all the values are pure date formats
            ModifyDate(strValues);
            FormatRange(strRange, objFomratInfo);
            Write(strRange, strValues);
        }

        /// <summary>
        /// Writes one value with optional formatting. Protected cells are skipped without an error,
        /// and formats change only when a format is given and CanChangeFormat allows it.
        /// </summary>
        public override void Write(string cell, string value, Talberen.Core.ClientData.DataSource.FormatInfo objFomratInfo)
        {
            //Snapshot to check whether a cell is protected 
            if (CheckRangeProtected(cell))
            {
                return;
            }
            if (objFomratInfo != null && this.CanChangeFormat)
            {
                FormatRange(cell, objFomratInfo);
            }
            Write(cell, value);
            // For log columns, the same format is applied once more after the write. The range
            // overload below clears formats of log columns on unprotected sheets before writing.
            if (IsLogColumn && objFomratInfo != null && this.CanChangeFormat)
            {
                FormatRange(cell, objFomratInfo);
            }
        }

        /// <summary>
        /// Wite a 2D values in the defined Range
        /// </summary>
        /// <param name="strRange"></param>
        /// <param name="strValues"></param>
        public override void Write<T>(string strRange, T[,] strValues)
        {
            // Writes a 2D array into strRange under the workbook lock, after confirming the sheet
            // exists. When IsMergeCellExist reports merged cells, the write is refused with a
            // DataSourceException and nothing is written.
            try
            {
                GetWorkbookLock();

                Common.Logging.TalberenLogger.Instance.LogDebug("Writing in cell Range:" + strRange);
                if (mobjWorkbook.Worksheets[RowSourceName] == null)
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), this.RowSourceName));
                }
                if (IsMergeCellExist(strRange))
                {
                    throw new DataSourceException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_UnableToWriteData"));
                }
                // Log columns are cleared first: on a protected sheet only the contents are
                // removed, otherwise only the formats. Any error here is ignored, so the write
                // still goes ahead.
                if (IsLogColumn)
                {
                    try
                    {
                        var rangeToClear = mobjWorkbook.Worksheets[RowSourceName].Range[strRange];
                        if (WorksheetProtected)
                        {
                            rangeToClear.ClearContents();
                        }
                        else
                        {
                            rangeToClear.ClearFormats();
                        }
                    }
                    catch
                    {
                    }
                }
                // Assigning the array fills the range from its top-left cell, with element [r,c]
                // going to row r and column c of the range. For "A1:B2" and a 2x2 array, [1,0]
                // lands in A2.
                mobjWorkbook.Worksheets[RowSourceName].Range[strRange].Cells.Value = strValues;
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

    }
}
