/*
 * Spreadsheet operations that each create their own Excel instance, open it, do one job and close
 * it in a finally block. One publishes a reference-data template from XML into workbook bytes.
 * Others list sheet names, infer a column schema from a sheet's header and first data rows, and
 * check a formula whose fields are mapped to column letters. GetColumnNameForSSG turns a 1-based
 * column number into spreadsheet letters and is used by both the schema and formula code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.Datasource.Spreadsheet;
using Talberen.Core.FinxServiceProxy.Data.ReferenceData;
using Talberen.Core.IntServerHelper.Entities;
using Talberen.Core.IntServerHelper.Interfaces;

namespace Talberen.Core.IntServerHelper.SpreadsheetActions
{
    public class SpreadsheetActions : ISpreadsheetActions
    {
        /// <summary>
        /// Returns the published workbook bytes. It returns null if publishing reports failure or
        /// any step throws, because the catch leaves worksheetData unset.
        /// </summary>
        public byte[] GetPublishedTemplate(PublishDetails publishDetails)
        {
            DataSourceConfig dataSourceConfig = new DataSourceConfig();
            dataSourceConfig.SavePhysicalFileInMemory = true;
            Excel excel = ExcelFactory.CreateExcelInstance(dataSourceConfig, DataSourceType.SpreadSheet, null);
            byte[] worksheetData = null;
            try
            {
                // The RFQ bytes are decoded as UTF-16 (Encoding.Unicode) before XML parsing; bytes
                // in another encoding fail to parse and give null.
                var xmlData = System.Text.Encoding.Unicode.GetString(publishDetails.RfqFileArray);
                XDocument doc = XDocument.Parse(xmlData);
                XElement referenceSourceInfo = doc.Root.Element("ReferenceDataSourceInfo");
                var mstrRowSourceName = referenceSourceInfo.GetValueOfElement<string>("RowSource");
                var referenceHeaderInfo = doc.Root.Element("ReferenceDataHeader");
                var mstrScriptPublishName = referenceSourceInfo.GetValueOfElement<string>("Title");
                // The sheet name comes from the XML's ReferenceDataSourceInfo/RowSource, and the
                // publish name from its Title. The other fields come from publishDetails.
                PublishTemplateStructure lostructPublishTemplate = new PublishTemplateStructure
                {
                    ExcelFileName = publishDetails.ExcelFileName,
                    SheetLock = true,
                    SheetName = mstrRowSourceName,
                    ScriptPublishName = mstrScriptPublishName,
                    ScriptName = publishDetails.ScriptName,
                    OverWriteHeader = true,
                    FileType = Talberen.Core.ClientData.DataSource.FileType.Rfq,
                    ServerscriptLocation = publishDetails.ServerScriptLocation,
                    ScriptDoc = doc,
                    LibraryId = publishDetails.LibraryId,
                    ServerFileGuid = publishDetails.SolutionId,
                    DataTemplateVersion = publishDetails.Version
                };
                bool blnOperationStatus = false;
                excel.DataSourceName = lostructPublishTemplate.ExcelFileName;
                excel.Open();
                blnOperationStatus = excel.PublishTemplate(lostructPublishTemplate, true);
                // The workbook is saved into memory, then its stream is read, only when
                // PublishTemplate succeeds.
                if (blnOperationStatus)
                {
                    excel.Save();
                    worksheetData = excel.DataSourceStream;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                excel.Close();
            }
            return worksheetData;
        }

        /// <summary>
        /// Lists the workbook's sheet names as the Excel instance reports them after Open; errors
        /// go to the caller after the workbook is closed.
        /// </summary>
        public List<string> GetSheets(SpreadsheetDetails spreadsheetDetails)
        {
            Excel excel = ExcelFactory.CreateExcelInstance(new DataSourceConfig(), DataSourceType.SpreadSheet, spreadsheetDetails.TemplateFile);
            List<string> lstSheets = new List<string>();
            try
            {
                excel.DataSourceName = spreadsheetDetails.FileName;
                excel.Open();
                lstSheets = excel.MlstRowSources;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                excel.Close();
            }
           
            return lstSheets;
        }

        /// <summary>
        /// Builds a schema from the sheet's used range: row 0 gives column names and row 1 gives
        /// each column's format. It also returns the fixed list of column letters. On any error it
        /// returns whatever was filled in, possibly an empty TemplateDetails.
        /// </summary>
        public TemplateDetails GetTemplateSchemaDetails(SpreadsheetDetails spreadsheetDetails)
        {
            Excel excel = ExcelFactory.CreateExcelInstance(new DataSourceConfig(), DataSourceType.SpreadSheet, spreadsheetDetails.TemplateFile);
            TemplateDetails templateDetails = new TemplateDetails();
            try
            {
                List<ReferenceDataModel> columns = new List<ReferenceDataModel>();
                excel.DataSourceName = spreadsheetDetails.FileName;
                excel.RowSourceName = spreadsheetDetails.SheetName;

                excel.Open();

                string strspreadsheetColumnAlphabets = string.Empty;

                UsedRangeInfo info = excel.GetUsedRange();
                object[,] values = info.UsedRangeValues;
                int firstRow = 0;

                try
                {
                    for (int col = 0; col < info.ColumnCount; col++)
                    {
                        string value = string.Empty;
                        string setInputValue = string.Empty;
                        string inputValue = string.Empty;
                        Type type = null;
                        // Columns with an empty header cell are skipped, so no schema entry exists
                        // for them.
                        if (values[firstRow, col] != null)
                        {
                            value = values[firstRow, col].ToString();
                            try
                            {
                                // A missing or empty second row falls back to "String(max)". A
                                // one-row range throws IndexOutOfRangeException here, and the
                                // inner catch turns that into the same default.
                                if (values[1, col] != null)
                                {
                                    inputValue = excel.GetRangeFormattingInfo(1, col);
                                }
                                else
                                {
                                    inputValue = "String(max)";
                                }
                            }
                            catch (Exception ex)
                            {                                
                                inputValue = "String(max)";
                            }

                            if (col >= 0)
                                strspreadsheetColumnAlphabets = GetColumnNameForSSG(col + 1);

                            var reference = new ReferenceDataModel(value, setInputValue, inputValue, 0, false, strspreadsheetColumnAlphabets, true, false, false,"");

                            columns.Add(reference);
                        }
                    }
                }

                catch (IndexOutOfRangeException ex)
                {
                }

                // If the used range has no row 0, the first header read throws and the outer
                // IndexOutOfRangeException catch keeps any columns gathered so far.
                templateDetails.TemplateSchema = columns;

                // The list of letters does not depend on the sheet.
                List<string> spreadsheetColumns = GetExcelColumns().ToList();

                templateDetails.SpreadsheetColumns = spreadsheetColumns;

            }
            catch (Exception ex)
            {
               
            }
            finally
            {
                excel.Close();
            }
            return templateDetails;

        }


        /// <summary>
        /// Yields column letters in sheet order: A–Z, then AA–ZZ, then AAA–ZZZ, 18,278 names in
        /// all. The filter drops pairs where a first letter is followed by an empty middle, which
        /// would repeat two-letter names.
        /// </summary>
        private IEnumerable<string> GetExcelColumns()
        {
               
            return (from c1 in spreadsheetColumnAlphabets
                    from c2 in spreadsheetColumnAlphabets
                    from c3 in spreadsheetColumnAlphabets.Skip(1)
                    where c1 == string.Empty || c2 != string.Empty
                    select c1 + c2 + c3);
        }

        /// <summary>
        /// The leading empty string lets the cross join in GetExcelColumns produce one- and
        /// two-letter names as well as three-letter ones.
        /// </summary>
        private string[] spreadsheetColumnAlphabets = new string[] { string.Empty, "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };

        /// <summary>
        /// Bijective base-26 with A=1. For example, 28 becomes 27; 27 % 26 = 1 gives "B"; 27 / 26 =
        /// 1 becomes 0, which gives "A"; the result is "AB". Zero or a negative number gives an
        /// empty string.
        /// </summary>
        public string GetColumnNameForSSG(int intCol)
        {
            string strColName = string.Empty;
            int currentCol = Convert.ToInt32(intCol);
            while (currentCol > 0)
            {
                currentCol--;
                strColName = System.Convert.ToChar(65 + currentCol % 26).ToString() + strColName;
                currentCol /= 26;
            }
            return strColName;
        }

        /// <summary>
        /// Each field is given a column by its position: the first is A, the second B, and so on.
        /// "[Field]" markers in the formula are replaced by the bare name, so "[Price]*[Qty]"
        /// becomes "Price*Qty" with Price→A and Qty→B. The rewritten formula is then evaluated
        /// against a blank in-memory Sheet1.
        /// </summary>
        public bool validateExcelFormula(FormulaEvaluationModel formulaEvaluationModel)
        {
            bool isValidFormula = false;
            string formulaWithFields = formulaEvaluationModel.Formula;

            DataSourceConfig dataSourceConfig = new DataSourceConfig() {InMemory= true,SavePhysicalFileInMemory=true };
            Excel excel = ExcelFactory.CreateExcelInstance(dataSourceConfig, DataSourceType.SpreadSheet, null);
            try
            {
                excel.RowSourceName = "Sheet1";
                excel.Open();
                var columnNameColumnAlphabetMap = new Dictionary<string, string>();

                int index = 1;

                // A field listed twice makes Dictionary.Add throw, which gives false.
                foreach(string field in formulaEvaluationModel.Fields)
                {
                    string columnName = string.Format("[{0}]", field);
                    formulaWithFields = formulaWithFields.Replace(columnName, field);
                    string ssgColumn = GetColumnNameForSSG(index);
                    columnNameColumnAlphabetMap.Add(field, ssgColumn);
                    index++;
                }

                // Finally, evaluate the formula
                isValidFormula = excel.EvaluateFormulaByCustomNames(formulaWithFields, columnNameColumnAlphabetMap);
            }
            catch (Exception ex)
            {
                // Any failure, including an evaluation error, counts as an invalid formula.
                isValidFormula = false;
            }
            finally
            {
                excel.Close();
            }
            return isValidFormula;
        }
    }
}
