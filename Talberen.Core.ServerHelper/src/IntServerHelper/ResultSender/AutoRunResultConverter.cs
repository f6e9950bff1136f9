/*
 * Turns an automated run's result into the JSON body that records its output data file. The run's
 * ROI log is mapped once and then used in one of three ways. A RunLaterSQL job gets the mapped log
 * back as is. A "Query" product gets a new data-file record with the raw workbook bytes. Any other
 * product gets a property update with the workbook as base64. For that last path, CustomProperties
 * opens the run's first workbook and reads the extra column properties configured for the
 * solution, which are merged into the update.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.ClientUtility;
using Talberen.Core.Datasource.Spreadsheet;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;
using Talberen.Core.ServerHelper;
using Talberen.Core.ServerHelper.Enums;
using Talberen.Core.ServerInfrastructure.Entities;

namespace Talberen.Core.IntServerHelper.ResultSender
{
    public class AutoRunResultConverter
    {

        /// <summary>
        /// The submission model passed in is changed in place: its first DataFile entry gets the
        /// ROI log and, for Query jobs, may first be created. Both data-file paths read
        /// runResult.DataSource, so it must hold at least one entry.
        /// </summary>
        public static string ConvertExecutedResult(JobDetail jobdetail, AutoRunResult runResult, SubmissionDataModel submissionDataModel, String baseurl)
        {
            var inputJson = string.Empty;
            var ResultJson = ROILogsMappingUtility.Instance.MapLogsToObject(jobdetail.ProductType, "XML", runResult.RoiLog, null);
            // RunLaterSQL jobs carry no data file, so the mapped log itself is the result.
            if (jobdetail.JobType.Equals(JobTypeEnum.RunLaterSQL.ToString()))
            {
                return ResultJson;
            }
            if (jobdetail.ProductType.Equals("Query"))
            {
                List<FileModel> files = new List<FileModel>();

                SubmissionDataModel submissionDataModelData = new SubmissionDataModel();
                // With no data file yet, one is made. Its name is the current time as
                // yyyyMMddhhmmss, an underscore, the first script file's name without its
                // extension, and ".xlsx". For example, script "Report.sql" gives
                // "<timestamp>_Report.xlsx".
                if(submissionDataModel.DataFile == null)
                {
                    submissionDataModel.DataFile = new List<DataFile>();
                    submissionDataModel.DataFile.Add(new DataFile());
                    submissionDataModel.DataFile[0].DataReviewProcess = "No Data Review Process";
                    submissionDataModel.DataFile[0].FileId = Guid.NewGuid();
                    submissionDataModel.DataFile[0].Title = DateTime.Now.ToString("yyyyMMddhhmmss") + "_" + Path.GetFileNameWithoutExtension(submissionDataModel.ScriptFiles[0].Title) + ".xlsx";
                }

                // Writes straight into the caller's model. Guid.Parse throws FormatException if
                // SolutionId is not a GUID string.
                submissionDataModel.DataFile[0].StoreRefId = Guid.Parse(jobdetail.ScriptInfo.SolutionId);
                submissionDataModelData.DataFile = submissionDataModel.DataFile;
                submissionDataModelData.DataFile[0].ScriptName = submissionDataModel.ScriptInfo[0].Title;
                submissionDataModelData.DataFile[0].Version = "1";
                submissionDataModelData.DataFile[0].ROI = ResultJson;
                submissionDataModelData.DataFile[0].ScriptStoreId = jobdetail.ScriptInfo.SolutionLibraryId;
                DataFileDetails reportJobModel = new DataFileDetails();
                List<DataFile> listFiles = new List<DataFile>();
                listFiles.Add(submissionDataModelData.DataFile[0]);

                var item = new FileContents();
                item.FileId = submissionDataModelData.DataFile[0].FileId.ToString();
                // Sends the first data source's bytes as they are; the other branch base64-encodes
                // them instead.
                item.FileBlob = runResult.DataSource.FirstOrDefault().DatasourceStream;
                List<FileContents> listContents = new List<FileContents>();
                listContents.Add(item);
                reportJobModel.DataFile = listFiles;
                reportJobModel.FileContents = listContents;
                // The Query payload always has exactly one DataFile and one FileContents, linked
                // by the same FileId string.
                inputJson = JsonConverter.SerializeObject<DataFileDetails>(reportJobModel);
            }
            else
            {
                DataFileDetailsPut dataFileDetails = new DataFileDetailsPut();
                dataFileDetails.Properties = new Dictionary<string, object>();
                dataFileDetails.FileContents = string.Empty;
                // The non-Query path needs an existing first DataFile with a FileId; the Guid cast
                // throws if FileId is null.
                Guid DataFileId = (Guid)submissionDataModel.DataFile[0].FileId;
                string dataTemplateVersion = submissionDataModel.DataFile[0].Version;
                submissionDataModel.DataFile[0].ROI = ResultJson;

                dataFileDetails.Properties.Add(Fileproperties.Version.ToString(), dataTemplateVersion);
                dataFileDetails.Properties.Add(Fileproperties.RoiLog.ToString(), ResultJson);
               
                // Custom keys are added after Version and RoiLog. A custom key that equals either
                // name makes Dictionary.Add throw ArgumentException.
                Dictionary<string, string> customColumnProperitesMap = CustomProperties.ProcessCustomProperties(runResult, jobdetail);
                foreach (var kvp in customColumnProperitesMap)
                    dataFileDetails.Properties.Add(kvp.Key, kvp.Value);

                dataFileDetails.FileContents = Convert.ToBase64String(runResult.DataSource.FirstOrDefault().DatasourceStream);

                inputJson = JsonConverter.SerializeObject<DataFileDetailsPut>(dataFileDetails);
            }
            return inputJson;


        }
    }


    public class CustomProperties
    {
        /// <summary>
        /// Returns the extended column properties for the run's data file, keyed by property name.
        /// The map is empty when the file's DataFileProp has no child elements, or when the service
        /// returns no custom column properties.
        /// </summary>
        public static Dictionary<string, string> ProcessCustomProperties(AutoRunResult runResult, JobDetail jobDetail)
        {
            var customColumnPropertiesMap = new Dictionary<string, string>();

            // The workbook is built from the first data source's stream before the emptiness check
            // that follows.
            Excel excel = ExcelFactory.CreateExcelInstance(new DataSourceConfig(), DataSourceType.SpreadSheet, runResult.DataSource.FirstOrDefault().DatasourceStream);

            // DataFileProp must have child elements. Its DataFileName and SheetName then select
            // the workbook and sheet to read.
            if (runResult.DataSource.Any() && runResult.DataSource[0].DataProps.Element("DataFileProp").HasElements == true)
            {
                excel.DataSourceName = runResult.DataSource[0].DataProps
                                                  .Element("DataFileProp")
                                                  .Element("DataFileName")
                                                  .Value;
                excel.RowSourceName = runResult.DataSource[0].DataProps
                                                .Element("DataFileProp")
                                                .Element("SheetName")
                                                .Value;
            }
            else
                return customColumnPropertiesMap;

            excel.Open();

            try
            {

                var customColumnPropertiesService = new FinxServiceProxy.Services.CustomColumnPropertiesService();
                Talberen.Common.Logging.TalberenLogger.Instance.LogDebug($"Solution Id: {jobDetail.ScriptInfo.SolutionLibraryId}");
                Talberen.Common.Logging.TalberenLogger.Instance.LogDebug($"Library Id: {jobDetail.ScriptInfo.SolutionId}");

                // Properties are looked up by the script's SolutionLibraryId and SolutionId pair.
                var result = customColumnPropertiesService.GetCustomColumnPropertiesList(jobDetail.ScriptInfo.SolutionLibraryId, jobDetail.ScriptInfo.SolutionId);
                if (result != null && result.Any())
                {
                    Talberen.Common.Logging.TalberenLogger.Instance.LogDebug("Custom Column Properties found: " + result.Any().ToString());
                    excel.Open();
                    // Fills the returned property list with values read from the workbook in the
                    // DataTemplate pattern. The converter then builds the map from those values.
                    excel.ReadRange(result, ReadPattern.DataTemplate);
                    customColumnPropertiesMap = CustomColumnPropertiesConverter.PopulateExtendedProperties(result, false);

                }
            }
            finally
            {
                // Closes the workbook even when the service call or the read throws.
                excel.Close();
            }


            return customColumnPropertiesMap;
        }
    }
}
