/*
 * Manages where published scripts sit in the workbook's hidden sheet and how the master XML
 * records them. FindEmptyCellForPublish picks a free row, FindAndRemoveExistingPublishedScript
 * clears the rows an earlier publish used, and UpdateMasterXmlToOverridePublishedScript replaces
 * the matching ScriptInfo entries in the master. All three work through the shared workbook field
 * and hiddenSheetName. A script's StartCell is a row number, and its SplitLength is the count of
 * cells along that row, from column number 7 on, that belong to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using System.Xml.Linq;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.ClientUtility;
using Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// Finds the empty cell for publish.
        /// First applied for new Studio version (3.2) publish cell in "G" column. Found empty cell from "Studio" sheet from "G" column.
        /// if sheet not present returns "2" and publish in old way
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns></returns>
        private string FindEmptyCellForPublish(string column = "G")
        {
            // Stays empty if the sheet exists but rows 3 to 256 are all filled, so the caller then
            // gets an empty string instead of a row.
            var cell = string.Empty;
            if (ifStudioSheetExists())
            {


                try
                {
                    // Scans down the given column, and the first null cell marks a free row. For
                    // example, if rows 3 and 4 hold values and row 5 is empty, the result is "5".
                    // Only the row number is returned, not the column letter.
                    for (short i = 3; i <= 256; i++)
                    {
                        var sRange = column + i.ToString();
                        object objCellValue = null;

                        // objCellValue is captured by the delegate so the value read inside
                        // ComRetryAction is available after Execute returns.
                        ComRetryAction.Action.Execute(delegate ()
                        {
                            objCellValue = mobjWorkbook.Worksheets[hiddenSheetName].Range[sRange].Value;

                        });

                        if (objCellValue == null)
                        {
                            cell = i.ToString();
                            break;
                        }
                    }
                }
                finally
                {

                }
            }
            else
            {
                // Without the sheet, row 2 is returned as a fixed fallback.
                cell = "2";
            }

            return cell;
        }


        /// <summary>
        /// Finds the and remove existing published script.
        /// Remove old published script if available for the given Template repository ID
        /// </summary>
        /// <param name="templateDetails">The template details.</param>
        /// <returns></returns>
        private string FindAndRemoveExistingPublishedScript(PublishTemplateStructure templateDetails)
        {
            // Returns the StartCell of the last script in ExistingPublishedScript, or an empty
            // string when that collection is null or empty, so a caller can reuse the freed row.
            var cell = string.Empty;
            int existingSplitLength = 0;

            if (templateDetails.ExistingPublishedScript != null)
            {
                foreach (var xScript in templateDetails.ExistingPublishedScript)
                {
                    cell = xScript.GetValueOfAttribute<string>("StartCell");
                    existingSplitLength = xScript.GetValueOfAttribute<int>("SplitLength");
                    // Column numbers start at 7 and advance by one per split piece. With StartCell
                    // "5" and SplitLength 3, the cells for columns 7, 8 and 9 in row 5 are
                    // cleared.
                    int j = 7;
                    for (int i = 0; i < existingSplitLength; i++)
                    {

                        var re = ConvertNumberToColumnName(j);

                        var objCellValue = mobjWorkbook.Worksheets[hiddenSheetName].Range[re + cell];

                        objCellValue.Clear();

                        j++;
                    }

                    //code to handle chained and multiscript scripts
                    var childPublishedScripts = xScript.Element("LinkedScriptInfo").Elements("ChainInfo");
                    var childCell = string.Empty;
                    foreach (var scripts in childPublishedScripts)
                    {

                        childCell = scripts.Element("ChainLink").GetValueOfAttribute<string>("StartCell");
                        existingSplitLength = scripts.Element("ChainLink").GetValueOfAttribute<int>("SplitLength");
                        // Reset because each child row is cleared again from column 7.
                        j = 7;
                        for (int i = 0; i < existingSplitLength; i++)
                        {

                            var re = ConvertNumberToColumnName(j);

                            var objCellValue = mobjWorkbook.Worksheets[hiddenSheetName].Range[re + childCell];

                            objCellValue.Clear();

                            j++;
                        }
                    }

                    childPublishedScripts = xScript.Element("MultiScriptInfo").Elements("MultiInfo");
                    foreach (var mscripts in childPublishedScripts)
                    {

                        childCell = mscripts.Element("MultiLink").GetValueOfAttribute<string>("StartCell");
                        existingSplitLength = mscripts.Element("MultiLink").GetValueOfAttribute<int>("SplitLength");
                        j = 7;
                        for (int i = 0; i < existingSplitLength; i++)
                        {

                            var re = ConvertNumberToColumnName(j);

                            var objCellValue = mobjWorkbook.Worksheets[hiddenSheetName].Range[re + childCell];

                            objCellValue.Clear();

                            j++;
                        }
                    }
                }
            }

            return cell;
        }

        /// <summary>
        /// Updates the master XML to override published script.
        /// Search published scripts in master file and update with new data
        /// </summary>
        /// <param name="templateDetails">The template details.</param>
        private void UpdateMasterXmlToOverridePublishedScript(PublishTemplateStructure templateDetails)
        {
            XDocument fMaster = GetMasterXml();

            foreach (XElement publishedScript in templateDetails.ExistingPublishedScript)
            {
                // Matching runs only when the master has at least one ScriptInfo. Otherwise the
                // script is skipped, but UpdateMaster still runs at the end.
                if (fMaster != null && fMaster.Element("TalberenStudioMaster") != null && fMaster.Element("TalberenStudioMaster").Elements("ScriptInfo") != null && fMaster.Element("TalberenStudioMaster").Elements("ScriptInfo").Count() > 0)
                {
                    // Matches on the text of the Name element and takes only the first entry with
                    // that name.
                    XElement repId = fMaster.Element("TalberenStudioMaster").Elements("ScriptInfo").FirstOrDefault(x => x.Element("Name").Value == publishedScript.Element("Name").Value);

                    if (repId != null)
                    {
                        var xDoc = GetPublishXDoc(templateDetails).ToString();
                        xDoc = EncryptionHandler.EncryptString(xDoc);
                        // Counts the 30000-character chunks of the encrypted text and always adds
                        // one. A length of 65000 gives 3, and exactly 60000 also gives 3.
                        int splitLength = (xDoc.Length / 30000) + 1;


                        repId.Element("Name").Value = templateDetails.ScriptPublishName;
                        repId.Attribute("SplitLength").Value = splitLength.ToString();

                        // The replacement carries the new template details but keeps the old
                        // StartCell, so the same row is reused. It starts with empty
                        // LinkedScriptInfo and MultiScriptInfo, which drops the old entry's links.
                        var repNode = new XElement("ScriptInfo",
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

                        // Inserting before removing keeps the new entry at the old one's place in
                        // the master's order.
                        repId.AddAfterSelf(repNode);

                        repId.Remove();
                    }
                }
            }
            // Saves the master once after all replacements, even when no entry matched.
            UpdateMaster(fMaster);
        }
    }
}
