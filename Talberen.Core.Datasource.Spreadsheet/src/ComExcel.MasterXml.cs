/*
 * Stores a master XML document of ScriptInfo entries in a hidden worksheet of the workbook,
 * encrypted and split across cells of column A. AddNewSheet creates and hides that sheet when
 * ifStudioSheetExists reports it missing. UpdateMasterXml and UpdateMasterXmlAfterRemove read the
 * document with GetMasterXml, then add, replace or remove one entry, matched on FileType and Name
 * ignoring case. Both then pass the changed document to UpdateMaster, which rewrites the cells.
 */
using SpreadsheetGear;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Talberen.Core.ClientData;
using Talberen.Core.ClientUtility;
using System.Xml.Linq;
using System.Linq;
using Talberen.Core.ClientData.Resources;
using Talberen.Common.Logging;
using ComRetry = Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        public override void AddNewSheet()
        {
            if (!ifStudioSheetExists())
            {
                dynamic mobjSheet = null;
                ComRetry.ComRetryAction.Action.Execute(() =>
                {
                    // The After argument is the sheet at index Count; Excel's collections are
                    // 1-based, so this is the last sheet and the new sheet goes at the end.
                    mobjSheet = mobjWorkbook.Worksheets.Add(After: mobjWorkbook.Worksheets.Item[mobjWorkbook.Worksheets.Count]);
                });
                ComRetry.ComRetryAction.Action.Execute(() =>
                {
                    mobjSheet.Name = hiddenSheetName;
                    mobjSheet.Visible = false;
                });

                // Records the hidden sheet's name in MlstRowSources alongside the other sheet
                // names.
                this.MlstRowSources.Add(hiddenSheetName);
            }
        }

        /// <summary>
        /// Only the first matching ScriptInfo is removed, so any duplicates with the same FileType
        /// and Name stay in the document.
        /// </summary>
        public void UpdateMasterXmlAfterRemove(XElement scriptDetails, bool removeElement)
        {
            XDocument masterDoc = GetMasterXml();
            List<XElement> elements = masterDoc.Descendants("ScriptInfo")
            .Where(scriptInfo => scriptInfo.Element("FileType").Value.Equals(scriptDetails.Element("FileType").Value, StringComparison.OrdinalIgnoreCase)
            && scriptInfo.Element("Name").Value.Equals(scriptDetails.Element("Name").Value, StringComparison.OrdinalIgnoreCase)).ToList();

            if (elements.Count > 0)
            {
                elements[0].Remove();
            }
            // The document is written back even when nothing matched.
            UpdateMaster(masterDoc);
            // When no entries remain, ClearRange is called for column A with 1 and 255.
            if (masterDoc.Descendants("ScriptInfo") != null && masterDoc.Descendants("ScriptInfo").Count() == 0)
            {
                ClearRange("A", "1", "255");
            }
        }

        protected override void UpdateMasterXml(XElement scriptDetails)
        {
            bool found = false;

            XDocument masterDoc = GetMasterXml();
            if (masterDoc != null)
            {
                if (masterDoc.Root != null)
                {
                    if (masterDoc.Root.HasElements)
                    {
                        // An existing entry with the same FileType and Name is replaced by
                        // scriptDetails; all other entries are kept.
                        XElement existing = masterDoc.Descendants("ScriptInfo")
                        .FirstOrDefault(scriptInfo => scriptInfo.Element("FileType").Value.Equals(scriptDetails.Element("FileType").Value, StringComparison.OrdinalIgnoreCase)
                        && scriptInfo.Element("Name").Value.Equals(scriptDetails.Element("Name").Value, StringComparison.OrdinalIgnoreCase));
                        if (existing != null)
                        {
                            existing.ReplaceWith(scriptDetails);
                            found = true;
                        }
                    }
                }
            }
            // Reached when the root has no child elements or no entry matched, so the details are
            // appended as a new entry.
            if (!found)
            {
                masterDoc.Root.Add(scriptDetails);
            }
            UpdateMaster(masterDoc);
        }

        private void UpdateMaster(XDocument masterDocUpdated)
        {
            try
            {
                List<string> lstContent = new List<string>();

                // 32000 keeps each chunk below Excel's limit of 32767 characters per cell.
                int chunckSize = 32000;
                int offset = 0;

                // The marker line is added before encryption, so it becomes part of the stored
                // text.
                string masterDocContent = EncryptionHandler.EncryptString("<!-- MasterDoc -->\n" + masterDocUpdated.ToString());

                // For a 70000-character string the chunks are 0–32000 and 32000–64000; at offset
                // 64000 the next chunk would pass the end, so the last 6000 characters are taken
                // and the loop breaks.
                while (offset < masterDocContent.Length)
                {
                    if (offset + chunckSize <= masterDocContent.Length)
                    {
                        lstContent.Add(masterDocContent.Substring(offset, chunckSize));
                    }
                    else
                    {
                        lstContent.Add(masterDocContent.Substring(offset));
                        break;
                    }
                    offset = offset + chunckSize;
                }

                int cellRow = 1;
                for (int content = 0; content < lstContent.Count; content++)
                {
                    try
                    {
                        dynamic selCell;
                        selCell = this.mobjWorkbook.Worksheets[hiddenSheetName].Range["A" + cellRow];
                        // A cell that cannot be edited stops the write with a DataSourceException
                        // naming the workbook; chunks already written to earlier rows stay in
                        // place.
                        if (selCell.AllowEdit == false)
                        {
                            throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ReadOnlyFile"), mobjWorkbook.Name));
                        }

                        // The leading apostrophe makes Excel store the chunk as plain text instead
                        // of reading it as a formula or number.
                        selCell.Value = "'" + lstContent[content];
                        // Incrementing here does not move selCell, so the formatting below still
                        // applies to the cell just written.
                        cellRow++;
                        selCell.WrapText = true;
                        selCell.RowHeight = 12;
                    }
                    finally
                    {

                    }
                }

                // Clear chunks left over from a longer earlier master so reading stops after the new ones.
                while (this.mobjWorkbook.Worksheets[hiddenSheetName].Range["A" + cellRow].Value != null)
                {
                    // Clearing stops at the first empty cell in column A.
                    this.mobjWorkbook.Worksheets[hiddenSheetName].Range["A" + cellRow].Clear();
                    cellRow++;
                }
            }
            finally
            {

            }
        }
    }
}
