/*
 * Publishes encrypted scripts and a master index into a hidden worksheet of a SpreadsheetGear
 * workbook, and provides the formatting, cell-reading and opening operations of the Excel data
 * source. The master index is an XML document of ScriptInfo entries. It is encrypted and stored in
 * 32000-character pieces down column A of the hidden sheet, and GetMasterXml joins and decrypts
 * those cells again. Each published script is encrypted and stored in 30000-character pieces
 * across one row, starting at column number 7. WriteFileOnCell returns that row and piece count,
 * which master entries keep as StartCell and SplitLength. Most workbook access runs between
 * GetWorkbookLock and ReleaseWorkbookLock in try/finally, and Open or OpenInMemory sets the
 * mobjWorkbook that every other method reads.
 */
namespace Talberen.Core.Datasource.Spreadsheet
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using Talberen.Core.ClientData;
    using Talberen.Core.ClientData.DataSource;
    using Talberen.Core.ClientData.Resources;
    using Talberen.Core.ClientUtility;
    using Talberen.Common.Logging;
    using static System.String;
    using Microsoft.Extensions.Logging;

    /// <summary>
    /// SpreadSheetGear Excel Class
    /// </summary>
    public partial class SpreadSheetGear : Excel
    {
        #region Public Members

        /// <inheritdoc/>
        public override void FormatRange(string strRange, FormatInfo objFomratInfo)
        {
            // Settings are applied to the range on the RowSourceName sheet in a fixed order. Most
            // settings are skipped when left at their empty value (blank, null, zero or false), so
            // only the requested attributes change, but both alignments are always written.
            try
            {
                this.GetWorkbookLock();

                if (!string.IsNullOrWhiteSpace(objFomratInfo.FontName))
                {
                    TalberenLogger.Instance.LogDebug("Fomratting - Set Font name: " + objFomratInfo.FontName);
                    this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].Font.Name = objFomratInfo.FontName;
                }

                // A zero or negative size leaves the current font size in place.
                if (objFomratInfo.FontSize > 0)
                {
                    TalberenLogger.Instance.LogDebug("Fomratting - Set Font size: " + objFomratInfo.FontSize.ToString());
                    this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].Font.Size = objFomratInfo.FontSize;
                }

                if (objFomratInfo.BackgroundColor != null)
                {
                    // Only the R, G and B channels are passed on, so any alpha in the given color
                    // is dropped.
                    this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].Interior.Color = global::SpreadsheetGear.Color.FromArgb(objFomratInfo.BackgroundColor.Value.R, objFomratInfo.BackgroundColor.Value.G, objFomratInfo.BackgroundColor.Value.B);
                }

                // This runs after the background color step, so when both BackgroundColor and
                // ClearBackgroundColor are set, the cleared state is what remains.
                if (objFomratInfo.ClearBackgroundColor)
                {
                    this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].Interior.ColorIndex = -2;
                }

                if (objFomratInfo.ForgroundColor != null)
                {
                    this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].Font.Color = global::SpreadsheetGear.Color.FromArgb(objFomratInfo.ForgroundColor.Value.R, objFomratInfo.ForgroundColor.Value.G, objFomratInfo.ForgroundColor.Value.B);
                }

                // A border color is applied only when BorderAround is true and BordersColor holds
                // a System.Drawing.Color; in every other case the borders are left untouched.
                if (objFomratInfo.BorderAround)
                {
                    if (objFomratInfo.BordersColor != null)
                    {
                        if (objFomratInfo.BordersColor is System.Drawing.Color)
                        {
                            System.Drawing.Color value = (System.Drawing.Color)(objFomratInfo.BordersColor as System.Drawing.Color?);
                            this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].Borders.Color = global::SpreadsheetGear.Color.FromArgb(value.R, value.G, value.B);
                        }
                    }
                }

                // A height of zero means leave the row height alone. A failure while setting it is
                // swallowed so the remaining settings are still applied.
                if (objFomratInfo.Height != 0)
                {
                    try
                    {
                        this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].RowHeight = (double)objFomratInfo.Height;
                    }
                    catch
                    {
                    }
                }

                // As with height, zero skips the step and a failure is ignored.
                if (objFomratInfo.Width != 0)
                {
                    try
                    {
                        this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].ColumnWidth = (double)objFomratInfo.Width;
                    }
                    catch
                    {
                    }
                }

                // CellFontStyle is tested flag by flag with a mask, so Bold combined with Italic
                // sets both. Flags only switch attributes on; a flag that is not set does not
                // remove existing bold, italic, underline or strikethrough.
                if (((int)objFomratInfo.CellFontStyle & (int)FontStyle.Bold) == (int)FontStyle.Bold)
                {
                    TalberenLogger.Instance.LogDebug("Fomratting - Set Font style Bold.");
                    this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].Font.Bold = true;
                }

                if (((int)objFomratInfo.CellFontStyle & (int)FontStyle.Italic) == (int)FontStyle.Italic)
                {
                    TalberenLogger.Instance.LogDebug("Fomratting - Set Font style Italic.");
                    this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].Font.Italic = true;
                }

                if (((int)objFomratInfo.CellFontStyle & (int)FontStyle.Underline) == (int)FontStyle.Underline)
                {
                    TalberenLogger.Instance.LogDebug("Fomratting - Set Font style Underline.");
                    this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].Font.Underline = global::SpreadsheetGear.UnderlineStyle.Single;
                }

                if (((int)objFomratInfo.CellFontStyle & (int)FontStyle.StrikeThrough) == (int)FontStyle.StrikeThrough)
                {
                    TalberenLogger.Instance.LogDebug("Fomratting - Set Font style Strikethrough.");
                    this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].Font.Strikethrough = true;
                }

                // The number format text is passed to the cells unchanged and only when it is not
                // blank.
                if (!string.IsNullOrWhiteSpace(objFomratInfo.NumberFormat))
                {
                    TalberenLogger.Instance.LogDebug("Number Fomratting");
                    this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].Cells.NumberFormat = objFomratInfo.NumberFormat;
                }

                // Only XLTop, XLCenter and XLBottom map directly. Any other value, including the
                // horizontal-only ones, gives Justify, so the vertical alignment is overwritten on
                // every call.
                switch (objFomratInfo.VerticalAlignment)
                {
                    case Alignment.XLTop:
                        this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].VerticalAlignment = global::SpreadsheetGear.VAlign.Top;
                        break;
                    case Alignment.XLCenter:
                        this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].VerticalAlignment = global::SpreadsheetGear.VAlign.Center;
                        break;
                    case Alignment.XLBottom:
                        this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].VerticalAlignment = global::SpreadsheetGear.VAlign.Bottom;
                        break;
                    default:
                        this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].VerticalAlignment = global::SpreadsheetGear.VAlign.Justify;
                        break;
                }

                // Only XLRight, XLLeft and XLCenter map directly; any other value resets the
                // horizontal alignment to General.
                switch (objFomratInfo.HorizontalAlignment)
                {
                    case Alignment.XLRight:
                        this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].HorizontalAlignment = global::SpreadsheetGear.HAlign.Right;
                        break;
                    case Alignment.XLLeft:
                        this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].HorizontalAlignment = global::SpreadsheetGear.HAlign.Left;
                        break;
                    case Alignment.XLCenter:
                        this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].HorizontalAlignment = global::SpreadsheetGear.HAlign.Center;
                        break;
                    default:
                        this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].HorizontalAlignment = global::SpreadsheetGear.HAlign.General;
                        break;
                }

                // Rows are fitted before columns, and an error from either fit is ignored so the
                // call still completes.
                if (objFomratInfo.AutoFit)
                {
                    try
                    {
                        this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].Rows.AutoFit();
                        this.mobjWorkbook.Worksheets[this.RowSourceName].Range[strRange].Columns.AutoFit();
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                // Runs whether or not a step above threw, so the workbook lock is never left held
                // by this method.
                this.ReleaseWorkbookLock();
            }
        }

        /// <inheritdoc/>
        public override List<string> GetRowsources()
        {
            // Returns the MlstRowSources list itself rather than a copy, so changes made by the
            // caller show up in the field that Open rebuilds and AddNewSheet appends to.
            return this.MlstRowSources;
        }

        /// <inheritdoc/>
        public override Dictionary<string, string> GetSelectedCellAttributes()
        {
            var outputDictionary = new Dictionary<string, string>();

            try
            {
                this.GetWorkbookLock();
                // The existence check is made on the RowSourceName sheet, but the values reported
                // below come from the active sheet and its active cell, which may be a different
                // sheet.
                if (this.mobjWorkbook.Worksheets[this.RowSourceName] == null)
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), this.RowSourceName));
                }

                // The dictionary has the keys SHEET, COLUMN and ROW, in that order.
                outputDictionary.Add("SHEET", this.mobjWorkbook.ActiveSheet.Name);
                // The active cell's column and row are zero-based and are made one-based here. An
                // active cell at row 0, column 0 gives ROW "1" and the COLUMN from
                // ConvertNumberToColumnName(1).
                outputDictionary.Add("COLUMN", ConvertNumberToColumnName(this.mobjWorkbook.ActiveWorksheet.WindowInfo.ActiveCell.Column + 1));
                outputDictionary.Add("ROW", (this.mobjWorkbook.ActiveWorksheet.WindowInfo.ActiveCell.Row + 1).ToString());
            }
            finally
            {
                this.ReleaseWorkbookLock();
            }

            return outputDictionary;
        }

        #endregion Public Members

        #region Private Methods

        /// <summary>
        /// <c>FindEmptyCellForPublish</c> private method to find and fetch the row number of first empty cell in excel file.
        /// </summary>
        /// <returns>
        /// Empty roew number.
        /// </returns>
        private string FindEmptyCellForPublish(string column = "G")
        {
            // Returns the row number, as a string, where the next script is to be written; its
            // pieces later go across that row from column number 7.
            try
            {
                this.GetWorkbookLock();
                // With no hidden sheet yet, publishing starts at row 2. Otherwise rows 3 to 256
                // are probed in the column (G by default), and the first row whose cell has no value is returned.
                if (this.ifStudioSheetExists())
                {
                    for (short i = 3; i <= 256; i++)
                    {
                        // Builds a cell address from column letters and row number, for example
                        // column "G" and i = 5 give "G5".
                        var rowCount = column + i.ToString();

                        var workSheetValue = this.mobjWorkbook.Worksheets[hiddenSheetName].Range[rowCount].Value;
                        // Only a cell with no value at all counts as free.
                        if (workSheetValue == null)
                        {
                            return i.ToString();
                        }
                    }
                }
                else
                {
                    return "2";
                }
            }
            finally
            {
                this.ReleaseWorkbookLock();
            }

            // Reached only when the hidden sheet exists and every probed row holds a value.
            // WriteFileOnCell then writes nothing for an empty row.
            return string.Empty;
        }

        /// <inheritdoc/>
        public override void AddNewSheet()
        {
            try
            {
                this.GetWorkbookLock();
                // Does nothing when the hidden sheet already exists, so repeated calls still leave
                // exactly one such sheet.
                if (!this.ifStudioSheetExists())
                {
                    global::SpreadsheetGear.IWorksheet newSheet = null;

                    newSheet = this.mobjWorkbook.Worksheets.Add();

                    // The name must be hiddenSheetName, because ifStudioSheetExists and every read
                    // and write of the master and scripts look the sheet up by that name.
                    newSheet.Name = hiddenSheetName;
                    newSheet.Visible = global::SpreadsheetGear.SheetVisibility.Hidden;
                    // Registering the sheet keeps GetRowsources in step with the workbook without
                    // another call to Open.
                    this.MlstRowSources.Add(hiddenSheetName);
                }
            }
            finally
            {
                this.ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// <c>UpdateMasterXml</c> protected method to update master xml in hidden sheet.
        /// </summary>
        /// <param name="scriptDetails"><c>XElement</c>parameter for passing script details to a specific row.</param>
        /// <returns>void.</returns>
        protected override void UpdateMasterXml(XElement scriptDetails)
        {
            try
            {
                this.GetWorkbookLock();
                // GetMasterXml returns null when the hidden sheet is missing, and a document with
                // only an empty TalberenStudioMaster root when column A is empty.
                XDocument masterDocument = this.GetMasterXml();
                // An existing entry with the same FileType and Name is removed and replaced by the
                // script details passed in; all other entries are kept.
                if (masterDocument != null && masterDocument.Root != null && masterDocument.Root.HasElements)
                {
                    masterDocument.Root.Elements("ScriptInfo").Where(scriptInfo => scriptInfo.Element("FileType").Value.Equals(scriptDetails.Element("FileType").Value, StringComparison.OrdinalIgnoreCase)
                        && scriptInfo.Element("Name").Value.Equals(scriptDetails.Element("Name").Value, StringComparison.OrdinalIgnoreCase)).Remove();
                }

                // The new entry is appended at the end of the root, after any old copy is removed,
                // so the order of the other entries is kept.
                masterDocument.Root.Add(scriptDetails);

                List<string> masterDocList = new List<string>();

                // Keeps each stored piece below the 32767-character limit of an Excel cell.
                int split = 32000;
                int fromPointer = 0;

                // The marker is an XML comment, so XDocument.Parse in GetMasterXml accepts it
                // after decryption. It is encrypted together with the document rather than stored
                // in clear.
                string masterDoc = "<!-- MasterDoc -->\n" + masterDocument.ToString();

                // encyrpted master doc for protection
                masterDoc = EncryptionHandler.EncryptString(masterDoc);

                // master xml splits
                while (fromPointer < masterDoc.Length)
                {
                    // Cuts the text into full pieces plus a remainder. A 70000-character string
                    // gives 32000, 32000 and 6000. A length of exactly 64000 gives two full
                    // pieces, and the loop ends without adding an empty one.
                    if (fromPointer + split <= masterDoc.Length)
                    {
                        masterDocList.Add(masterDoc.Substring(fromPointer, split));
                    }
                    else
                    {
                        masterDocList.Add(masterDoc.Substring(fromPointer));
                        break;
                    }

                    fromPointer += split;
                }

                // Pieces go to A1, A2 and so on in order, which is the order in which GetMasterXml
                // reads them back until it meets an empty cell.
                int rowindex = 1;

                for (int i = 0; i < masterDocList.Count; i++)
                {
                    var MasterDocCell = this.mobjWorkbook.Worksheets[hiddenSheetName].Range["A" + rowindex];
                    // A cell that cannot be edited stops the write with a DataSourceException
                    // naming the workbook. Pieces written before that point stay in their cells.
                    if (!MasterDocCell.AllowEdit)
                    {
                        throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ReadOnlyFile"), this.mobjWorkbook.Name));
                    }

                    MasterDocCell.Value = masterDocList[i];
                    rowindex++;
                    MasterDocCell.WrapText = true;
                    MasterDocCell.RowHeight = 12;
                }

                // Clear chunks left over from a longer earlier master so reading stops after the new ones.
                while (this.mobjWorkbook.Worksheets[hiddenSheetName].Range["A" + rowindex].Value != null)
                {
                    // Moves down column A until the first empty cell, so only the cells directly
                    // after the new pieces are cleared.
                    this.mobjWorkbook.Worksheets[hiddenSheetName].Range["A" + rowindex].Clear();
                    rowindex++;
                }
            }
            finally
            {
                this.ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// <c>FindAndRemoveExistingPublishedScript</c> private method that helps to find and remove existing published script in the hidden sheet.
        /// </summary>
        /// <param name="templateDetails"><c>PublishTemplateStructure</c>to pass template data.</param>
        /// <returns>
        /// String. 
        /// </returns>
        private string FindAndRemoveExistingPublishedScript(PublishTemplateStructure templateDetails)
        {
            // Returns the StartCell of the last existing entry processed, so the new script reuses
            // that row. The result is an empty string when there are no existing entries, and
            // WriteFileOnCell then writes nothing.
            string startCell = string.Empty;

            try
            {
                this.GetWorkbookLock();
                int splitLength = 0;
                if (templateDetails.ExistingPublishedScript != null)
                {
                    foreach (XElement existingScript in templateDetails.ExistingPublishedScript)
                    {
                        // StartCell holds only a row number, because the column letters are put in
                        // front of it when each address is built.
                        startCell = existingScript.GetValueOfAttribute<string>("StartCell");

                        splitLength = existingScript.GetValueOfAttribute<int>("SplitLength");
                        // Pieces start at column number 7 and take one column each, as in
                        // WriteFileOnCell. For example, StartCell "4" with SplitLength 3 clears
                        // columns 7, 8 and 9 of row 4.
                        var colNo = 7;
                        for (int i = 0; i < splitLength; i++)
                        {
                            var columnName = ConvertNumberToColumnName(colNo);
                            var workSheetValue = this.mobjWorkbook.Worksheets[hiddenSheetName].Range[columnName + startCell];
                            workSheetValue.Clear();
                            colNo++;
                        }

                        // Each existing entry must have a LinkedScriptInfo element. Every
                        // ChainInfo in it has a ChainLink whose own StartCell and SplitLength are
                        // cleared in the same way.
                        var linkedScripts = existingScript.Element("LinkedScriptInfo").Elements("ChainInfo");
                        string splitStart = string.Empty;
                        foreach (var linkedScript in linkedScripts)
                        {
                            splitStart = linkedScript.Element("ChainLink").GetValueOfAttribute<string>("StartCell");
                            splitLength = linkedScript.Element("ChainLink").GetValueOfAttribute<int>("SplitLength");
                            colNo = 7;
                            for (int i = 0; i < splitLength; i++)
                            {
                                var columnName1 = ConvertNumberToColumnName(colNo);
                                var workSheetValue = this.mobjWorkbook.Worksheets[hiddenSheetName].Range[columnName1 + splitStart];
                                workSheetValue.Clear();
                                colNo++;
                            }
                        }

                        // Likewise each entry must have MultiScriptInfo, and every MultiLink's
                        // pieces are cleared from column number 7 onward.
                        var multiLinkedScripts = existingScript.Element("MultiScriptInfo").Elements("MultiInfo");
                        foreach (var multilinkedScript in multiLinkedScripts)
                        {
                            splitStart = multilinkedScript.Element("MultiLink").GetValueOfAttribute<string>("StartCell");
                            splitLength = multilinkedScript.Element("MultiLink").GetValueOfAttribute<int>("SplitLength");
                            colNo = 7;
                            for (int i = 0; i < splitLength; i++)
                            {
                                var columnName1 = ConvertNumberToColumnName(colNo);
                                var workSheetValue = this.mobjWorkbook.Worksheets[hiddenSheetName].Range[columnName1 + splitStart];
                                workSheetValue.Clear();
                                colNo++;
                            }
                        }
                    }
                }
            }
            finally
            {
                this.ReleaseWorkbookLock();
            }

            return startCell;
        }

        /// <summary>
        /// <c>UpdateMasterXmlToOverridePublishedScript</c> private method that helps to update master Xml with new published details.
        /// </summary>
        /// <param name="templateDetails">PublishTemplateStructure, passing template details to helpfetch master Xml and  perform updation.</param>
        /// <returns>void. ModifiedXml is updated to the hidden sheet.</returns>
        private void UpdateMasterXmlToOverridePublishedScript(PublishTemplateStructure templateDetails)
        {
            // The master is only rewritten when it has at least one ScriptInfo entry; otherwise
            // the method does nothing.
            XDocument origiinalMaster = this.GetMasterXml();

            if (origiinalMaster != null && origiinalMaster.Element("TalberenStudioMaster") != null && origiinalMaster.Element("TalberenStudioMaster").Elements("ScriptInfo") != null && origiinalMaster.Element("TalberenStudioMaster").Elements("ScriptInfo").Count() > 0)
            {
                foreach (var publishedScript in templateDetails.ExistingPublishedScript)
                {
                    // Matches by Name with an exact, case-sensitive comparison, unlike the
                    // case-insensitive match in UpdateMasterXml.
                    var scriptNode = origiinalMaster.Element("TalberenStudioMaster").Elements("ScriptInfo").FirstOrDefault(x => x.Element("Name").Value == publishedScript.Element("Name").Value);

                    if (scriptNode != null)
                    {
                        // The template is serialized and encrypted here only to work out how many
                        // 30000-character pieces it needs.
                        string finalizeScript = this.GetPublishXDoc(templateDetails).ToString();

                        finalizeScript = EncryptionHandler.EncryptString(finalizeScript);
                        // Integer division plus one; for example, 45000 characters give 45000 /
                        // 30000 + 1 = 2, the same two pieces WriteFileOnCell produces for that
                        // length.
                        int splitLength = (finalizeScript.Length / 30000) + 1;

                        scriptNode.Element("Name").Value = templateDetails.ScriptPublishName;
                        scriptNode.Attribute("SplitLength").Value = splitLength.ToString();

                        // The replacement keeps the old StartCell so it points at the same row.
                        // LinkedScriptInfo and MultiScriptInfo are written empty, which drops any
                        // earlier chain or multi links.
                        var updatedTemplate = new XElement(
                            "ScriptInfo",
                            new XAttribute("StartCell", publishedScript.GetValueOfAttribute<string>("StartCell")),
                            new XAttribute("SplitLength", splitLength),
                            new XAttribute("RepositoryID", templateDetails.RepositoryID),
                            new XElement("Name", templateDetails.ScriptPublishName),
                            new XElement("FileType", templateDetails.FileType),
                            new XElement("SheetName", templateDetails.SheetName),
                            new XElement("ScriptName", templateDetails.ScriptName),
                            new XElement("LockSheet", templateDetails.SheetLock),
                            new XElement("LinkedScriptInfo"),
                            new XElement("MultiScriptInfo"),
                            new XElement("ServerscriptPath", templateDetails.ServerscriptLocation),
                            new XElement("ScriptVersionTag", templateDetails.ScriptVersion),
                            new XElement("DataTemplateVersionTag", templateDetails.DataTemplateVersion),
                            new XElement("ServerFileGuid", templateDetails.ServerFileGuid),
                            new XElement("SolutionType", templateDetails.SolutionType));
                        // Inserting after the old node and then removing it keeps the entry in its
                        // original position in the master.
                        scriptNode.AddAfterSelf(updatedTemplate);
                        scriptNode.Remove();
                   }
                }

                // The whole master is written once, after every matching entry has been replaced.
                this.UpdateMaster(origiinalMaster);
            }
        }

        /// <summary>
        /// <c>UpdateMaster</c> private method to update upon probable changes in data acquired from master xml.
        /// </summary>
        /// <param name="masterDocUpdated">XDocument, to save to hidden sheet.</param>
        private void UpdateMaster(XDocument masterDocUpdated)
        {
            // Stores the given document as it is, using the same marker, encryption and
            // 32000-character pieces as UpdateMasterXml, without adding or removing any entry.
            try
            {
                List<string> masterDocList = new List<string>();

                int split = 32000;
                int fromPointer = 0;

                // Like UpdateMasterXml, this adds the marker comment, encrypts the whole document
                // once and splits the result into 32000-character chunks.
                string masterDoc = EncryptionHandler.EncryptString("<!-- MasterDoc -->\n" + masterDocUpdated.ToString());

                // master xml splits
                while (fromPointer < masterDoc.Length)
                {
                    if (fromPointer + split <= masterDoc.Length)
                    {
                        masterDocList.Add(masterDoc.Substring(fromPointer, split));
                    }
                    else
                    {
                        masterDocList.Add(masterDoc.Substring(fromPointer));
                        break;
                    }

                    fromPointer += split;
                }

                // Pieces start at A1 so GetMasterXml finds the start of the master first.
                int startIndex = 1;

                for (int i = 0; i < masterDocList.Count; i++)
                {
                    var masterDocCell = this.mobjWorkbook.Worksheets[hiddenSheetName].Range["A" + startIndex];
                    // A locked cell stops the write with a DataSourceException that names the
                    // workbook.
                    if (!masterDocCell.AllowEdit)
                    {
                        throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ReadOnlyFile"), this.mobjWorkbook.Name));
                    }

                    // encyrpted master doc for protection
                    masterDocCell.Value = masterDocList[i];

                    startIndex++;
                    masterDocCell.WrapText = true;
                    masterDocCell.RowHeight = 12;
                }

                // Clear chunks left over from a longer earlier master so reading stops after the new ones.
                while (this.mobjWorkbook.Worksheets[hiddenSheetName].Range["A" + startIndex].Value != null)
                {
                    // Clears cells in column A until the first empty one, so a shorter master does
                    // not pick up pieces left over from an older one.
                    this.mobjWorkbook.Worksheets[hiddenSheetName].Range["A" + startIndex].Clear();
                    startIndex++;
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// <c>WriteFileOnCell</c> private method to write to the file in line number.
        /// </summary>
        /// <param name="templateDetails"> <c>templateDetails</c> Paggameter1 for containing Template Details.</param>
        /// <returns>String array.</returns>
        protected override string[] WriteFileOnCell(PublishTemplateStructure templateDetails)
        {
            // With OverWriteSheet, the old pieces are cleared first and their row is reused;
            // otherwise the next free row is found.
            string rowNumberToSave = string.Empty;

            if (templateDetails.OverWriteSheet)
            {
                rowNumberToSave = this.FindAndRemoveExistingPublishedScript(templateDetails);
            }
            else
            {
                rowNumberToSave = this.FindEmptyCellForPublish();
            }

            // The whole template is encrypted before it is split, so the pieces must be joined in
            // column order before decrypting.
            var finalizeScript = this.GetPublishXDoc(templateDetails).ToString();

            // for protection
            finalizeScript = EncryptionHandler.EncryptString(finalizeScript);

            List<string> finalScript = new List<string>();

            // For example, 65000 encrypted characters give pieces of 30000, 30000 and 5000, a
            // count of 3.
            int split = 30000;
            int fromPointer = 0;

            // split into pieces 30000 for executable
            while (fromPointer < finalizeScript.Length)
            {
                if (fromPointer + split <= finalizeScript.Length)
                {
                    finalScript.Add(finalizeScript.Substring(fromPointer, split));
                }
                else
                {
                    finalScript.Add(finalizeScript.Substring(fromPointer));
                    break;
                }

                fromPointer += split;
            }

            // When no row was found, nothing is written, but the result still carries the piece
            // count.
            if (!string.IsNullOrEmpty(rowNumberToSave))
            {
                // Column number 7 is where FindAndRemoveExistingPublishedScript expects the first
                // piece.
                var workSheetcolumnname = 7;

                for (int i = 0; i < finalScript.Count; i++)
                {
                    var columnName = ConvertNumberToColumnName(workSheetcolumnname);
                    try
                    {
                        // The lock is taken and released around each piece rather than once for
                        // the whole row.
                        this.GetWorkbookLock();
                        var publishCell = this.mobjWorkbook.Worksheets[hiddenSheetName].Range[columnName + rowNumberToSave];

                        if (!publishCell.AllowEdit)
                        {
                            throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ReadOnlyFile"), this.mobjWorkbook.Name));
                        }

                        publishCell.Value = finalScript[i];
                        workSheetcolumnname++;
                        publishCell.WrapText = true;
                        publishCell.RowHeight = 12;
                    }
                    finally
                    {
                        this.ReleaseWorkbookLock();
                    }
                }
            }

            // Returns the row and piece count, for example {"3", "3"}. These become the StartCell
            // and SplitLength that FindAndRemoveExistingPublishedScript reads later.
            return new string[] { rowNumberToSave, finalScript.Count.ToString() };
        }
        #endregion Private Methods

        #region Public Overrides

        /// <summary>
        /// <c>GetRangeValue</c> public method to fetch range value.
        /// </summary>
        /// <param name="row">The row number of the cell to fetch value from.</param>
        /// <param name="cell">The cell number of the cell to fetch value from.</param>
        /// <returns>string.</returns>
        public override string GetRangeValue(int row, int cell)
        {
            // Reads from the RowSourceName sheet and returns an empty string when the cell has no
            // value.
            try
            {
                this.GetWorkbookLock();
                var worksheet = this.mobjWorkbook.Worksheets[this.RowSourceName];
                var cells = worksheet.Cells[row, cell];

                if (cells != null && cells.Value != null)
                {
                    // Uses ToString on the raw value, so numbers come back in .NET formatting, not
                    // in the cell's number format.
                    return cells.Value.ToString();
                }
            }
            finally
            {
                this.ReleaseWorkbookLock();
            }

            return string.Empty;
        }

        /// <summary>
        /// <c>GetRangeValue</c> private method to fetch range value.
        /// </summary>
        /// <param name="pstrCellAddress">The cell address variable.</param>
        /// <param name="sheetName">Sheet name parameter.</param>
        /// <returns>Fetches the range value in string.</returns>
        private string GetRangeValue(string pstrCellAddress, string sheetName)
        {
            string strReturnVal = string.Empty;
            object objValue = null;

            try
            {
                this.GetWorkbookLock();
                // With TextPattern, the text as displayed in the cell is returned; otherwise the
                // underlying value is returned.
                if (this.ObjDataSourceConfig.ObjReadPattern == ReadPattern.TextPattern)
                {
                    objValue = this.mobjWorkbook.Worksheets[sheetName].Range[pstrCellAddress].Text;
                }
                else
                {
                    objValue = this.mobjWorkbook.Worksheets[sheetName].Range[pstrCellAddress].Value;
                }
            }
            catch
            {
            }
            finally
            {
                this.ReleaseWorkbookLock();
            }

            // An empty cell and a failed read both end up here, so both return an empty string;
            // GetMasterXml relies on this to stop reading.
            if (objValue == null)
            {
                strReturnVal = string.Empty;
            }
            else
            {
                strReturnVal = objValue.ToString();
            }

            return strReturnVal;
        }

        /// <summary>
        /// <c>GetMasterXml</c> method to fetch master xml from hidden sheet.
        /// </summary>
        /// <returns>XDocument</returns>
        private XDocument GetMasterXml()
        {
            XDocument masterXml = null;
            // Returns null when the hidden sheet does not exist.
            if (this.ifStudioSheetExists())
            {
                StringBuilder masterDocIntilal = new StringBuilder();
                // Reads A1 through A255 and stops at the first empty cell.
                for (int i = 1; i < 256; i++)
                {
                    var masterDocLocation = this.GetRangeValue("A" + i, hiddenSheetName);

                    if (IsNullOrEmpty(masterDocLocation))
                    {
                        break;
                    }

                    masterDocIntilal.Append(masterDocLocation);
                }

                try
                {
                    if (!IsNullOrEmpty(masterDocIntilal.ToString()))
                    {
                        // The joined text is decrypted as a whole and then parsed, marker comment
                        // included.
                        masterXml = XDocument.Parse(EncryptionHandler.DecryptString(masterDocIntilal.ToString()));
                    }
                    else
                    {
                        // An empty column A yields a document holding only an empty
                        // TalberenStudioMaster root.
                        masterXml = new XDocument();
                        masterXml.Add(new XElement("TalberenStudioMaster"));
                    }
                }
                catch
                {
                    // Any decryption or parse failure is replaced by an Exception whose message
                    // names the hidden sheet; the original exception is not passed on.
                    throw new Exception(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_InvalidDataForPublish"), hiddenSheetName));
                }
            }

            return masterXml;
        }

        /// <summary>
        /// <c>IsScriptNameUnique</c> protected to check whether script name exists in any of the existing scripts.
        /// </summary>
        /// <param name="templateStructure">PublishTemplateStructure, passing template details to validate if template name exists.</param>
        /// <returns>bool.</returns>
        protected override bool IsScriptNameUnique(PublishTemplateStructure templateStructure)
        {
            bool isUniqueScript = true;
            try
            {
                this.GetWorkbookLock();
                // Without the hidden sheet there are no published scripts, so the name is reported
                // as unique.
                if (this.ifStudioSheetExists())
                {
                    var scriptNodes = this.GetMasterXml().Root.Elements();
                    // Names are compared case-insensitively with the invariant culture, while
                    // RepositoryID must match exactly.
                    var existingScriptwithSameName = scriptNodes.Where(x => x.GetValueOfElement<string>("Name").Equals(templateStructure.ScriptPublishName, StringComparison.InvariantCultureIgnoreCase) && x.GetValueOfAttribute<string>("RepositoryID").Equals(templateStructure.RepositoryID));
                    if (existingScriptwithSameName.Count() > 0)
                    {
                        foreach (var existingScript in existingScriptwithSameName)
                        {
                            // A same-named entry on the same sheet does not count, so a script can
                            // be published again there. For example, with "Report" stored for
                            // Sheet1, publishing "report" for Sheet1 gives true, and for Sheet2
                            // gives false.
                            if (!existingScript.GetValueOfElement<string>("SheetName").Equals(templateStructure.SheetName))
                            {
                                isUniqueScript = false;
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                this.ReleaseWorkbookLock();
            }

            return isUniqueScript;
        }

        #endregion Public Overrides

        #region const&Methods
        /// <summary>
        /// <c>ifStudioSheetExists</c> private method to check if hidden sheet exists.
        /// </summary>
        /// <returns>bool.True/False</returns>
        private bool ifStudioSheetExists()
        {
            try
            {
                this.GetWorkbookLock();
                bool studioSheetExists = false;
                // A null lookup by name is taken to mean the hidden sheet is absent.
                if (this.mobjWorkbook.Sheets[hiddenSheetName] != null)
                {
                    studioSheetExists = true;
                }

                // Returning inside try still runs the finally block, so the lock is released.
                return studioSheetExists;
            }
            finally
            {
                this.ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Creates the workbook in memory when ObjDataSourceConfig == "InMemory".
        /// False to maintain the excel data in memro.
        /// </summary>
        private void OpenInMemory()
        {
            try
            {
                //// Workbook in memory needs a worksheetSet and then later after addiing workbook to worksheetset active worksheet name has been checked and updated.
                this.mobjWorkbookSet = global::SpreadsheetGear.Factory.GetWorkbookSet();
                // This workbook set is created without the culture argument used by the file and
                // stream paths of Open.
                this.mobjWorkbook = this.mobjWorkbookSet.Workbooks.Add();
                // Renaming the only sheet to RowSourceName lets later lookups by RowSourceName
                // find it.
                this.mobjWorkbook.ActiveSheet.Name = this.RowSourceName;
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so mobjWorkbook may be left unset after a
                // failure.
                TalberenLogger.Instance.LogError(ex.Message, ex);
            }
        }

        /// <inheritdoc/>
        public override void Open()
        {
            // The in-memory path applies only when the workbook is not opened from a stream. It
            // skips the sheet listing, the protection flags and GetLockOnDataFile.
            if (this.ObjDataSourceConfig.InMemory && !this.isOpenedFromStream)
            {
                this.OpenInMemory();
            }
            else
            {
                TalberenLogger.Instance.LogDebug("Opening Excel workbook with the specified filename : " + this.DataSourceName);

                this.alreadyOpen = false;
                // A name with no extension gives an empty string, which fails every check below
                // and leads to the invalid-format exception.
                string extension = Path.GetExtension(this.DataSourceName);
                // The extension check ignores case, so ".XLSX" is accepted too.
                if (extension.Equals(".xlsx", StringComparison.OrdinalIgnoreCase) || extension.Equals(".xls", StringComparison.OrdinalIgnoreCase) || extension.Equals(".xlsm", StringComparison.OrdinalIgnoreCase))
                {
                    if (this.isOpenedFromStream)
                    {
                        if (this.DataSourceStream != null)
                        {
                            this.mobjWorkbookSet = global::SpreadsheetGear.Factory.GetWorkbookSet(this.RunLaterServerFetchCultureInfo());
                            this.mobjWorkbook = this.mobjWorkbookSet.Workbooks.OpenFromMemory(this.DataSourceStream);
                            // Setting FullName gives the workbook read from the stream the
                            // DataSourceName.
                            this.mobjWorkbook.FullName = this.DataSourceName;
                        }
                        else
                        {
                            // Without a stream, a blank workbook is created instead of failing.
                            this.mobjWorkbookSet = global::SpreadsheetGear.Factory.GetWorkbookSet();
                            this.mobjWorkbook = this.mobjWorkbookSet.Workbooks.Add();
                        }
                    }
                    else if (this.mobjWorkbook == null)
                    {
                        // A missing file produces a new empty workbook. It takes the
                        // DataSourceName only when SavePhysicalFileInMemory is set.
                        if (!File.Exists(this.DataSourceName))
                        {
                            this.mobjWorkbookSet = global::SpreadsheetGear.Factory.GetWorkbookSet(this.RunLaterServerFetchCultureInfo());
                            this.mobjWorkbook = this.mobjWorkbookSet.Workbooks.Add();
                            if (this.ObjDataSourceConfig.SavePhysicalFileInMemory)
                            {
                                this.mobjWorkbook.FullName = this.DataSourceName;
                            }
                        }
                        else
                        {
                            this.mobjWorkbookSet = global::SpreadsheetGear.Factory.GetWorkbookSet(this.RunLaterServerFetchCultureInfo());
                            // The stored password is passed so protected files can be opened.
                            this.mobjWorkbook = this.mobjWorkbookSet.Workbooks.Open(this.DataSourceName, this.DataSourcePassword);
                        }
                    }
                    else
                    {
                        // An existing workbook is reused with its own workbook set, and
                        // alreadyOpen records that it was not opened by this call.
                        this.mobjWorkbookSet = this.mobjWorkbook.WorkbookSet;
                        this.alreadyOpen = true;
                    }

                    try
                    {
                        this.GetWorkbookLock();
                        this.ReadOnly = this.mobjWorkbook.ReadOnlyRecommended;
                        this.IsWorkBookStructureProtected = this.mobjWorkbook.ProtectStructure;
                        // The sheet list is rebuilt from scratch in worksheet order, so a second
                        // Open does not duplicate names.
                        this.MlstRowSources.Clear();

                        // Get the number of sheets and add to the list of sheets
                        if (this.mobjWorkbook.Worksheets.Count > 0)
                        {
                            // Loop through the sheets and get the sheet names and store to the list
                            for (int i = 0; i < this.mobjWorkbook.Worksheets.Count; i++)
                            {
                                this.MlstRowSources.Add(this.mobjWorkbook.Worksheets[i].Name);
                                this.dictSheetProtect = new Dictionary<string, bool>();
                                // The protection state of the RowSourceName sheet is recorded once
                                // its name has been added to the list.
                                if (this.MlstRowSources.Contains(this.RowSourceName))
                                {
                                    var sheetdetails = this.mobjWorkbook.Worksheets[this.RowSourceName].ProtectContents;
                                    this.dictSheetProtect[this.RowSourceName] = sheetdetails;
                                    this.WorksheetProtected = sheetdetails;
                                }
                            }
                        }
                    }
                    finally
                    {
                        this.ReleaseWorkbookLock();
                    }

                    // Called after the workbook lock has been released.
                    this.GetLockOnDataFile();

                    TalberenLogger.Instance.LogDebug("Excel workbook is opened successfully");
                }
                else
                {
                    // Any extension other than .xlsx, .xls or .xlsm throws with a localized
                    // message.
                    throw new Exception(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_InvalidExcelFormat"));
                }
            }
        }
        #endregion
    }
}
