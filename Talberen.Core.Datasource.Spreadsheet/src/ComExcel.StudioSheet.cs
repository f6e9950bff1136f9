/*
 * Stores and reads encrypted publish data on a hidden worksheet of the open workbook. A publish
 * document is serialized, encrypted and spread across the cells of one row, while a master
 * document is rebuilt by joining column A cells and decrypting them, and the name-uniqueness check
 * queries that rebuilt master document. Version strings and single cells are read back as plain
 * values. The version, master and uniqueness reads first test that the hidden sheet exists; when
 * it does not, they return an empty list, a null document or true instead of touching the
 * workbook.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.Resources;
using Talberen.Core.ClientUtility;
using Talberen.Common.Logging;
using DataSource = Talberen.Core.ClientData.DataSource;
using ComRetry = Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// Returns three strings: the target row address, the number of chunks and the script's
        /// SheetNameLocked value. When overwriting, the row comes from removing the existing
        /// published script; otherwise an empty cell is looked up in column G.
        /// </summary>
        protected override string[] WriteFileOnCell(DataSource.PublishTemplateStructure templateDetails)
        {
            string addrss = string.Empty;
            if (templateDetails.OverWriteSheet)
            {
                addrss = FindAndRemoveExistingPublishedScript(templateDetails);
            }
            else
            {
                addrss = FindEmptyCellForPublish("G");
            }
            string publishXml = GetPublishXDoc(templateDetails).ToString();
            publishXml = EncryptionHandler.EncryptString(publishXml);

            var publishChunks = new List<string>();

            // Each chunk stays under Excel's 32,767-character cell limit, and the leading
            // apostrophe makes Excel keep the value as text. Example: a 65,000-character string
            // gives chunks of 30,000, 30,000 and 5,000; an exactly 60,000-character string gives
            // two full chunks and the loop ends without the else branch; an empty string gives
            // none.
            int chunkSize = 30000;
            for (int i = 0; i < publishXml.Length; i += chunkSize)
            {
                if (i + chunkSize <= publishXml.Length)
                {
                    publishChunks.Add("'" + publishXml.Substring(i, chunkSize));
                }
                else
                {
                    publishChunks.Add("'" + publishXml.Substring(i));
                    break;
                }
            }
            string validate_result;
            // With an empty address nothing is written, yet the chunk count is still returned.
            if (!string.IsNullOrEmpty(addrss))
            {
                // Chunks go into consecutive columns of the address row, starting at column number
                // 7 and moving one column right per chunk.
                int n = 7;
                for (int i = 0; i < publishChunks.Count; i++)
                {
                    string columnName = ConvertNumberToColumnName(n);
                    try
                    {
                        var rg = mobjWorkbook.Worksheets[hiddenSheetName].Range[columnName + addrss];
                        // A non-editable cell stops the write with a localized read-only error
                        // naming the workbook; chunks already written stay in place.
                        if (!rg.AllowEdit)
                        {
                            throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(Talberen.Core.ClientData.Resources.ResourceManagerName.CoreResourceManager, "IDM_ReadOnlyFile"), mobjWorkbook.Name));
                        }
                        rg.Value = publishChunks[i];
                        n++;
                        // Wrapping with a fixed 12-point height keeps the row short despite the
                        // long text in each cell.
                        rg.WrapText = true;
                        rg.RowHeight = 12;
                    }
                    finally
                    {

                    }
                }

            }
            // Read from the script document whether or not anything was written.
            validate_result = templateDetails.ScriptDoc.Root.GetValueOfElement<string>("SheetNameLocked");
            return new string[] { addrss, publishChunks.Count.ToString(), validate_result };

        }

        /// <summary>
        /// Reads column 10 from row 3 down to the first empty cell, up to row 256 at most, with
        /// each read going through the COM retry helper. Any exception ends the scan and the values
        /// collected so far are returned; an absent hidden sheet gives an empty list.
        /// </summary>
        public List<string> GetVersionInfo()
        {
            var versions = new List<string>();
            if (ifStudioSheetExists())
            {
                try
                {
                    int rangeCellPos = 10;
                    string con = ConvertNumberToColumnName(rangeCellPos);
                    for (short x = 3; x <= 256; x++)
                    {
                        string cellNo = con + x;
                        object cellvalue = null;
                        ComRetry.ComRetryAction.Action.Execute(() => cellvalue = mobjWorkbook.Worksheets[hiddenSheetName].Range[cellNo].Value);
                        if (cellvalue == null)
                            break;
                        versions.Add(cellvalue.ToString());
                    }
                }
                catch (Exception)
                {

                }
            }
            return versions;
        }

        /// <summary>
        /// Joins column A cells from row 1 up to the first empty one, then decrypts and parses the
        /// result. Returns null when the hidden sheet is absent, and an empty TalberenStudioMaster
        /// root when no cells hold data.
        /// </summary>
        public XDocument GetMasterXml()
        {
            XDocument masterXml = null;
            if (ifStudioSheetExists())
            {
                try
                {
                    StringBuilder sbRst = new StringBuilder();
                    // At most rows 1 through 255 are joined, so data beyond that is ignored.
                    // Decryption and parse failures are not caught here and reach the caller.
                    for (int i = 1; i < 256; i++)
                    {
                        var value = GetRangeValue(i, 1, hiddenSheetName);
                        if (string.IsNullOrEmpty(value))
                        {
                            break;
                        }
                        sbRst.Append(value);

                    }

                    if (!string.IsNullOrEmpty(sbRst.ToString()))
                    {
                        masterXml = XDocument.Parse(EncryptionHandler.DecryptString(sbRst.ToString()));
                    }
                    else
                    {
                        masterXml = new XDocument();
                        masterXml.Add(new XElement("TalberenStudioMaster"));
                    }
                }
                finally
                {

                }
            }
            return masterXml;
        }
        /// <summary>
        /// Returns false only when the master document holds an entry with the same name (ignoring
        /// case), RepositoryID and DataTemplateVersionTag but a different SheetName; a match on the
        /// same sheet still counts as unique. Returns true when the hidden sheet is absent.
        /// </summary>
        protected override bool IsScriptNameUnique(DataSource.PublishTemplateStructure templateStructure)
        {

            bool ret = true;
            IEnumerable<XElement> lstScript;
            if (ifStudioSheetExists())
            {
                try
                {

                    // Root is non-null here because GetMasterXml returns null only when the sheet
                    // is absent, which was just checked. The name comparison ignores case, while
                    // the two attribute comparisons are ordinal and case-sensitive.
                    lstScript = GetMasterXml().Root.Elements().Where(x => x.GetValueOfElement<string>("Name").Equals(templateStructure.ScriptPublishName, StringComparison.InvariantCultureIgnoreCase) && x.GetValueOfAttribute<string>("RepositoryID").Equals(templateStructure.RepositoryID) && x.GetValueOfAttribute<string>("DataTemplateVersionTag").Equals(templateStructure.DataTemplateVersion));
                    if (lstScript.Count() > 0)
                    {
                        foreach (XElement script in lstScript)
                        {

                            if (!script.GetValueOfElement<string>("SheetName").Equals(templateStructure.SheetName))
                            {
                                ret = false;
                                break;
                            }
                        }
                    }
                }
                finally
                {

                }
            }
            return ret;
        }

        /// <summary>
        /// Reports whether the hidden sheet exists, as judged by RowsourceExists.
        /// </summary>
        private bool ifStudioSheetExists()
        {
            bool ifStudioSheetExists = false;
            try
            {

                if (RowsourceExists(hiddenSheetName))
                {
                    ifStudioSheetExists = true;
                }
            }
            finally
            {

            }
            return ifStudioSheetExists;

        }

        /// <summary>
        /// Builds a one-row table whose string columns are named by the given cell addresses, each
        /// holding that cell's value from ReadCell.
        /// </summary>
        public override DataTable Read(List<string> pastrColumnList)
        {
            using (DataTable lobjDataTable = new DataTable())
            {
                // Keeps the table's formatting independent of the user's locale.
                lobjDataTable.Locale = CultureInfo.InvariantCulture;
                foreach (string lstrColumn in pastrColumnList)
                {
                    // A duplicate address yields a single column; the second loop then just writes
                    // that column again.
                    if (!lobjDataTable.Columns.Contains(lstrColumn))
                    {
                        TalberenLogger.Instance.LogDebug("Reading cell address:" + lstrColumn);
                        lobjDataTable.Columns.Add(lstrColumn, typeof(string));
                    }
                }

                DataRow ldr = lobjDataTable.Rows.Add();
                foreach (string lstrColumn in pastrColumnList)
                {
                    ldr[lstrColumn] = ReadCell(lstrColumn);
                    TalberenLogger.Instance.LogDebug("Reading cell address" + lstrColumn + " Value is" + ldr[lstrColumn]);
                }
                return lobjDataTable;
            }
        }
    }
}
