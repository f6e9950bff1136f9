/*
 * Turns a UTF-16 XML template definition and an uploaded workbook into published workbook bytes.
 * The definition's ReferenceDataSourceInfo supplies the sheet name and publish title, and the
 * request supplies the file, script, library and solution identifiers. Both are gathered into one
 * PublishTemplateStructure that is handed to the spreadsheet engine. The engine is opened, asked
 * to publish, and saved before its stream is read.
 */
using System.Xml.Linq;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.Datasource.Spreadsheet;
using Talberen.Core.FinxServiceProxy.Data.ReferenceData;

namespace Talberen.Core.IntServerHelper.PublishTemplate
{
    public class PublishTemplate
    {
        /// <summary>
        /// Same as the spreadsheet-action publish, but it loads the supplied workbook bytes, sets
        /// no template version and catches nothing: any failure propagates.
        /// </summary>
        public byte[] GetPublishedTemplate(PublishDetails publishDetails)
        {
            // Encoding.Unicode decodes the bytes as UTF-16 little-endian, so the definition must
            // be stored that way to parse.
            var xmlData = System.Text.Encoding.Unicode.GetString(publishDetails.RfqFileArray);

            XDocument doc = XDocument.Parse(xmlData);
            XElement referenceSourceInfo = doc.Root.Element("ReferenceDataSourceInfo");
            var mstrRowSourceName = referenceSourceInfo.GetValueOfElement<string>("RowSource");
            var referenceHeaderInfo = doc.Root.Element("ReferenceDataHeader");
            var mstrScriptPublishName = referenceSourceInfo.GetValueOfElement<string>("Title");

            PublishTemplateStructure lostructPublishTemplate = new PublishTemplateStructure();
            lostructPublishTemplate.ExcelFileName = publishDetails.ExcelFileName;
            // Sheet locking and header overwriting are switched on for every publish made here.
            lostructPublishTemplate.SheetLock = true;
            lostructPublishTemplate.SheetName = mstrRowSourceName;
            lostructPublishTemplate.ScriptPublishName = mstrScriptPublishName;
            lostructPublishTemplate.ScriptName = publishDetails.ScriptName;
            lostructPublishTemplate.OverWriteHeader = true;
            lostructPublishTemplate.FileType = Talberen.Core.ClientData.DataSource.FileType.Rfq;
            lostructPublishTemplate.ServerscriptLocation = publishDetails.ServerScriptLocation;
            // The whole parsed definition travels with the structure, not only the values read
            // from it.
            lostructPublishTemplate.ScriptDoc = doc;
            lostructPublishTemplate.LibraryId = publishDetails.LibraryId;
            lostructPublishTemplate.ServerFileGuid = publishDetails.SolutionId;
            bool blnOperationStatus = false;

            byte[] worksheetData = null;

            // The workbook is built from the caller's bytes rather than an empty in-memory file.
            Excel excel = ExcelFactory.CreateExcelInstance(new DataSourceConfig(), DataSourceType.SpreadSheet, publishDetails.ExcelFileArray);
            excel.DataSourceName = lostructPublishTemplate.ExcelFileName;
            excel.Open();

            blnOperationStatus = excel.PublishTemplate(lostructPublishTemplate,true);
            if (blnOperationStatus)
            {
                // Save runs before DataSourceStream is read, so the returned bytes are taken after
                // the publish.
                excel.Save();
                worksheetData = excel.DataSourceStream;
            }
            // Not in finally, so an exception from Open, PublishTemplate or Save leaves the
            // workbook open.
            excel.Close();
            // This is null whenever PublishTemplate reports false.
            return worksheetData;
        }
    }
}
