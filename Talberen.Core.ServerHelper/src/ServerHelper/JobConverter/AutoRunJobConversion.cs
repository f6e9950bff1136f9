/*
 * Builds the AutoRunData package that a processor runs, starting from a JobDetail. It downloads
 * the solution text and uses FileHandler to expand it into scripts. It then chooses at most one
 * data source, either the referenced data file or a template from the solution, and collects input
 * files from the same solution text. Each script's properties get the data source's DataFileName
 * element, and the server parameters, execution XML and a FinxHeaders block are attached. The
 * submission model goes by ref through each FileHandler call, so any changes those calls make
 * reach the caller. Forms conversion is not supported and always throws.
 */
using Talberen.Core.ServerHelper.Interfaces;
using Talberen.Core.FinxServiceProxy.Services;
using Talberen.Core.ServerInfrastructure.Entities;
using System;
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using System.Xml.Linq;
using ProcEnitities = Talberen.Core.ServerInfrastructure.Entities;
using System.Collections.Generic;
using System.Linq;
using Talberen.Core.FinxServiceProxy.Data.Constants;
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.ServerInfrastructure;
using Talberen.Core.ServerHelper.Enums;

namespace Talberen.Core.ServerHelper.JobConverter
{
    public class AutoRunJobConversion : IJobConverter<ProcEnitities.AutoRunData>
    {
        public string finxurl = "";
        public ProcEnitities.AutoRunData ConvertJobDetail(JobDetail jobDetail,ref SubmissionDataModel submissionDataModel,string baseurl)
        {

            try
            {
                TalberenLogger.Instance.LogDebug("Start job detail conversion");
                var autoRun = new ProcEnitities.AutoRunData();
                FileHandler filehandlerService = new FileHandler();
                FileGetPostService fileGetService = new FileGetPostService();
                FileBlobReceiver blobReceiverSvc = new FileBlobReceiver();
                // Optional script name override. It is empty when RunProperties is null or lacks
                // the key, and it is passed only to the script expansion call.
                string dataprovider = string.Empty;
                if (jobDetail.RunProperties != null)
                {
                    dataprovider = jobDetail.RunProperties.ContainsKey("RunTimeScriptName") ? jobDetail.RunProperties["RunTimeScriptName"].ToString() : "";
                }
                string fileScriptData = string.Empty;
                // ReferenceData solutions are fetched from "ReferenceDataQuerySol" and all others
                // from "Scripts"; the test is ordinal and case-sensitive. The fetched text is
                // reused later for templates and input files.
                if (jobDetail.SolutionType == "ReferenceData")
                {
                    fileScriptData = fileGetService.GetbyId("ReferenceDataQuerySol", jobDetail.ScriptInfo.SolutionLibraryId, jobDetail.ScriptInfo.SolutionId, "");
                }
                else
                {

                    fileScriptData = fileGetService.GetbyId("Scripts", jobDetail.ScriptInfo.SolutionLibraryId, jobDetail.ScriptInfo.SolutionId, "");
                }
                // Each returned FileDetail carries base64 content in Fileblob and XML properties
                // in Fileprop.
                List<FileDetail> fileScripts = filehandlerService.SetFileContents(
                    fileScriptData, "Scripts", ref submissionDataModel
                    , jobDetail.DestinationStoreRefID, blobReceiverSvc, dataprovider);
                int count = 0;
                autoRun.ScriptInfo = new ProcEnitities.ScriptInfo[fileScripts.Count];
                foreach (var filedetail in fileScripts)
                {
                    // The ScriptProps child is cut out and parsed again, so each script gets a
                    // standalone document with ScriptProps as its root. If Fileprop has no
                    // ScriptProps element, ToString is called on null and the method throws.
                    XDocument script = XDocument.Parse(XDocument.Parse(filedetail.Fileprop).Root.Element("ScriptProps").ToString());
                    autoRun.ScriptInfo[count] = new ProcEnitities.ScriptInfo
                    {
                        ScriptBlob = Convert.FromBase64String(filedetail.Fileblob),
                        ScriptProps = script
                    };
                    count++;
                }

                TalberenLogger.Instance.LogDebug("jobDetail.DataSources.FileId : " + jobDetail.DataSources.DataFileId);

              
                // A data source is looked for only when a data file is named or the product is
                // Query, compared case-insensitively. Otherwise DataSource stays null.
                if (!string.IsNullOrEmpty(jobDetail.DataSources.DataFileId)
                    || jobDetail.ProductType.Equals("Query", System.StringComparison.InvariantCultureIgnoreCase))
                {

                    List<FileDetail> fileDataFiles = new List<FileDetail>();
                    // Transaction and ReferenceData products, matched with exact case, read from
                    // "DataFiles". Every other product, Query included, reads from
                    // "DataTemplates".
                    string datatype = jobDetail.ProductType.Equals("Transaction") || jobDetail.ProductType.Equals("ReferenceData") ? "DataFiles" : "DataTemplates";

                    // RunLaterSQL jobs skip data loading, so their DataSource stays null.
                    if (!jobDetail.JobType.Equals(JobTypeEnum.RunLaterSQL.ToString()))
                    {

                        if (!string.IsNullOrEmpty(jobDetail.DataSources.DataFileId))
                        {
                            string DataFileUrl = string.Empty;
                            DataFileUrl= fileGetService.GetbyId(datatype, jobDetail.DataSources.DataFileLibraryId, jobDetail.DataSources.DataFileSolutionId, jobDetail.DataSources.DataFileId);
                            fileDataFiles = filehandlerService.SetFileContents(DataFileUrl , datatype, ref submissionDataModel, jobDetail.DestinationStoreRefID, blobReceiverSvc, "");
                        }
                        else if ((jobDetail.SolutionType != "ReferenceData") || ((jobDetail.SolutionType == "ReferenceData") && submissionDataModel.Data_Templates.Count != 0))
                        {
                            fileDataFiles = filehandlerService.SetTemplate(fileScriptData, ref submissionDataModel, jobDetail.ScriptInfo.SolutionLibraryId);
                        }

                        int DataSourceCount = 0;

                        // Only the first FileDetail is used, stored in a one-element array, even
                        // when more than one came back.
                        if (fileDataFiles.Count > 0)
                        {
                            autoRun.DataSource = new ProcEnitities.DataSource[1];
                            autoRun.DataSource[DataSourceCount] = new ProcEnitities.DataSource
                            {
                                DatasourceStream = Convert.FromBase64String(fileDataFiles[0].Fileblob),
                                DataProps = XDocument.Parse(fileDataFiles[0].Fileprop)
                            };
                        }

                    }
                }

                TalberenLogger.Instance.LogDebug("done with data source");
                // Input files come from the same solution text as the scripts, with no script name
                // override.
                var inputFiles = filehandlerService.SetFileContents(fileScriptData, "InputFiles", ref submissionDataModel
                    , jobDetail.DestinationStoreRefID, blobReceiverSvc, "");
                count = 0;
                autoRun.InputFiles = new List<ProcEnitities.InputFiles>();
                foreach (var filedetail in inputFiles)
                {
                    XDocument inputs = XDocument.Parse(filedetail.Fileprop);
                    var inputfile = new ProcEnitities.InputFiles
                    {
                        InputFileBlob = Convert.FromBase64String(filedetail.Fileblob),
                        InputFileProps = inputs
                    };

                    autoRun.InputFiles.Add(inputfile);
                }

                // Adding an XElement that already has a parent makes a copy in LINQ to XML, so
                // each script gets its own DataFileName. The data props must contain DataFileName,
                // because the debug log calls ToString on it.
                foreach (var scriptFile in autoRun.ScriptInfo)
                {
                    if (autoRun.DataSource != null && autoRun.DataSource.Count() > 0)
                    {
                        TalberenLogger.Instance.LogDebug("updating data source name");
                        TalberenLogger.Instance.LogDebug(autoRun.DataSource[0].DataProps.Root.Element("DataFileName").ToString());
                        scriptFile.ScriptProps.Root.Add(autoRun.DataSource[0].DataProps.Root.Element("DataFileName"));
                    }
                }

                autoRun.ServerParams = jobDetail.ServerParams;

                autoRun.ExecutionInfoXML = jobDetail.ExecutionInfoXml;

                // Tenant, teamspace and user come from BaseService's static values, not from
                // jobDetail. Library and solution come from ScriptInfo.
                XElement finxheaders = new XElement("FinxHeaders",new XElement("TenantId", BaseService.TenantId), new XElement("TeamspaceId", BaseService.TeamSpaceId),
                    new XElement("UserId", BaseService.UserId), new XElement("LibraryId", jobDetail.ScriptInfo.SolutionLibraryId),
                     new XElement("SolutionId", jobDetail.ScriptInfo.SolutionId),
                     new XElement("DataFileId", jobDetail.DataSources != null ? jobDetail.DataSources.DataFileId : ""));

                autoRun.FinxHeaders = finxheaders;

                TalberenLogger.Instance.LogDebug("complete job detail conversion");
                return autoRun;
            }
            catch (ServerProcessorException spex)
            {
                TalberenLogger.Instance.LogError(spex.StackTrace);
                throw;
            }
            catch (System.Exception ex)
            {
                TalberenLogger.Instance.LogError("Error coverting job detail:" + ex.Message);
                TalberenLogger.Instance.LogError(ex.StackTrace);
                throw;
            }
        }

    }

    /// <summary>
    /// Any call throws NotSupportedException.
    /// </summary>
    public class ExecuteJobConversion : IJobConverter<ProcEnitities.FormsData>
    {
        public ProcEnitities.FormsData ConvertJobDetail(JobDetail s,ref SubmissionDataModel submissionDataModel,string baseurl)
        {
            throw new NotSupportedException("Forms job conversion is not supported.");
        }
    }
}
