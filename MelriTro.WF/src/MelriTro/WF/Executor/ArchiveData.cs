/*
 * Archives old data files for one tenant and teamspace, one data file per pass of a loop, by
 * calling the Archive_DataFile stored procedure. Run walks the libraries and, for each library,
 * its solutions. For each solution it asks the process service for the next data file to archive
 * before the cutoff date. For each hit it loads every version of the file and its workflow
 * processes, builds two XML strings and two blob id lists, and passes them all to the procedure.
 * The shared FinxContext is filled from the job before any service call, because the calls read it
 * or its tenant and teamspace ids. Every async call is blocked on, so Run has done all its work
 * before it returns.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.Workflow;
using System.Data.SqlClient;
using System.Xml;


namespace MelriTro.WF.Executor
{
    /// <summary>
    /// Scheduler job that runs an archive pass for the tenant and teamspace carried by the
    /// JobModel; JobCallBack is not supported.
    /// </summary>
    public class ArchiveData : IJob
    {
        /// <summary>
        /// Ambient tenant, teamspace and user context. Run overwrites it from the job, and the
        /// library, solution and data item services take it as an argument.
        /// </summary>
        private readonly FinxContext finxContext;
        Microsoft.Extensions.Logging.ILoggerFactory loggerFactory = null;
        /// <summary>
        /// Replaced by jobModel.JobData at the start of Run, so the initial empty dictionary is
        /// only a placeholder until then.
        /// </summary>
        Dictionary<object, object> jobAruguments = new Dictionary<object, object>();

        private readonly ILogger<ArchiveData> logger = null;
        private readonly IProcessService processService = null;
        private readonly ILibraryService libraryService = null;
        private readonly ISolutionService solutionService = null;
        private readonly INewDataItemService newDataItemService = null;
        private FinxDbContext finxDbContext = null;
        
        public ArchiveData(
                     ILoggerFactory loggerFactory, FinxContext finxContext,
                     IProcessService processService, ILibraryService libraryService, ISolutionService solutionService, INewDataItemService newDataItemService, FinxDbContext finxDbContext
            ) 
        {
            this.loggerFactory = loggerFactory;
            // The logger is built from the injected factory rather than injected directly, so its
            // category is ArchiveData.
            this.logger = new Logger<ArchiveData>(this.loggerFactory);
            this.finxContext = finxContext;

            this.processService = processService;
            this.libraryService = libraryService;
            this.solutionService = solutionService;
            this.newDataItemService = newDataItemService;
            this.finxDbContext = finxDbContext;

        }

        /// <summary>
        /// Does all the work synchronously: the async service calls are blocked on with .Result,
        /// and the finished response is wrapped in Task.FromResult. Any exception from a service or
        /// the database leaves Run directly rather than as a faulted task.
        /// </summary>
        Task<JobResponse> IJob.Run(JobModel jobModel)
        {
            logger.LogDebug("Entering Run AchiveData");

            // Set before the loop because GetLibraries, GetSolutionsAsync and
            // GetDataFileAllVersions all receive finxContext. GetDataFileIdToArchive and
            // GetAllProcessForDataFile read TenantId.Value and TeamspaceId.Value, which throw if
            // the job left them null.
            finxContext.TenantId = jobModel.TenantId;
            finxContext.TeamspaceId = jobModel.TeamspaceId;
            finxContext.LoggedInUserId = jobModel.CreatedBy;
            jobAruguments = jobModel.JobData;
            // The job data key is the variable's own name, "ArchiveDataBeforeDate". A missing key
            // throws KeyNotFoundException, and the value must be convertible by
            // Convert.ToDateTime.
            DateTime ArchiveDataBeforeDate = Convert.ToDateTime(jobAruguments[nameof(ArchiveDataBeforeDate)]);
            List<Guid> Libraries = new List<Guid>();
            List<Guid> Solutions = new List<Guid>();
            bool shouldContinue = true;
            // Each pass either archives one data file, or drops one exhausted solution or library.
            // The loop ends only when the library list becomes empty.
            while (shouldContinue)
            {
                var librariesId = Guid.Empty;
                var processingSoln = Guid.Empty;
                // Libraries are fetched once, when the job data has no LibrariesToProcess key and
                // the list is still empty. Later passes shrink this list instead of reloading it.
                if (!jobAruguments.ContainsKey("LibrariesToProcess") && Libraries.Count() == 0)
                {
                    Libraries = libraryService.GetLibraries(finxContext).Result.Select(x => x.id).ToList();
                }
                // The first library in the list is always the one being worked on. It leaves the
                // list only when it has no solutions left.
                if (Libraries.Count() > 0)
                {
                    librariesId = Libraries.First();

                    // Solutions are loaded for the current library only when the list is empty.
                    // That happens on the first pass and again after the previous library's
                    // solutions have all been removed, so each library gets a fresh solution list.
                    if (!jobAruguments.ContainsKey("SolutionsToProcess") && Solutions.Count() == 0)
                    {
                        Solutions = solutionService.GetSolutionsAsync(finxContext, librariesId).Result.Select(x => x.FileId).ToList();
                    }

                    // A library with no solutions at all skips to the else branch below and is
                    // removed at once.
                    if (Solutions.Count > 0)
                    {
                        processingSoln = Solutions.First();
                                               
                        // Task.Run moves the await onto the thread pool before .Result blocks on
                        // it. A Guid.Empty result means the solution has nothing left to archive
                        // before the cutoff.
                        Guid DataFileIdToArchive = Task.Run(async () => await processService.GetDataFileIdToArchive(finxContext.TenantId.Value, finxContext.TeamspaceId.Value, processingSoln, ArchiveDataBeforeDate)).Result;
                        if (DataFileIdToArchive != Guid.Empty){
                            List<MelriTro.SharedInfra.Models.DataFileListItemWithSupporitngDocsDetails> dataFileWithVersionDetailsList = newDataItemService.GetDataFileAllVersions(finxContext, processingSoln, DataFileIdToArchive ).Result.ToList();
                            // Precondition: at least one version must be flagged IsLatest. With
                            // none, df is null and reading Title throws. The title and created
                            // date of the latest version name the archived file.
                            MelriTro.SharedInfra.Models.DataFileListItemWithSupporitngDocsDetails df = dataFileWithVersionDetailsList.Where(x => x.IsLatest).FirstOrDefault();
                            string title = df.Title;
                            DateTime? createdDate = df.CreatedDate;
                            List<MelriTro.Workflow.Shared.WFProcessModel> processList = Task.Run(async () => await processService.GetAllProcessForDataFile(finxContext.TenantId.Value, finxContext.TeamspaceId.Value, processingSoln, DataFileIdToArchive)).Result;
                            // Max over DateTime? skips null completion dates and gives null when
                            // every date is null or there are no processes. For example, dates
                            // {null, 3 Mar, 7 Mar} give 7 Mar.
                            DateTime? processCompletionDate = processList.Max(x => x.CompletionDate);
                            // The history XML is built from both the processes and the versions,
                            // then passed to the procedure as ProcessHistoryXml.
                            var processHistoryXml = MelriTro.Workflow.WFProcessHelper.CreateofflineHistory(processList, dataFileWithVersionDetailsList);
                            string dataFilesXml = String.Empty;
                            dataFilesXml = CreateDatafileXml(dataFileWithVersionDetailsList);
                            // Every version contributes its own FileId, and every supporting
                            // document of every version contributes its FileId. Duplicates are
                            // removed later, when the lists are joined.
                            List<Guid> dataFileBlobsToCopy = new List<Guid>();
                            List<Guid> supportingDocsBlobsToCopy = new List<Guid>();
                            foreach (var item in dataFileWithVersionDetailsList)
                            {
                                dataFileBlobsToCopy.Add(item.FileId);
                                foreach (var docItems in item.SupportingDocuments)
                                {
                                    supportingDocsBlobsToCopy.Add(docItems.FileId);
                                }
                            }
                            // The eight parameters are bound by name, in the order the EXEC text
                            // below lists them. A name changed here must also change there.
                            var DataFileIdParam = new SqlParameter();
                            DataFileIdParam.ParameterName = "DataFileId";
                            DataFileIdParam.Direction = System.Data.ParameterDirection.Input;
                            DataFileIdParam.SqlDbType = System.Data.SqlDbType.UniqueIdentifier;
                            DataFileIdParam.Value = DataFileIdToArchive;


                            var processHistoryXmlParam = new SqlParameter();
                            processHistoryXmlParam.ParameterName = "ProcessHistoryXml";
                            processHistoryXmlParam.Direction = System.Data.ParameterDirection.Input;
                            processHistoryXmlParam.SqlDbType = System.Data.SqlDbType.NVarChar;
                            processHistoryXmlParam.Value = processHistoryXml;

                            var dataFileXmlParam = new SqlParameter();
                            dataFileXmlParam.ParameterName = "DataFileXml";
                            dataFileXmlParam.Direction = System.Data.ParameterDirection.Input;
                            dataFileXmlParam.SqlDbType = System.Data.SqlDbType.NVarChar;
                            dataFileXmlParam.Value = dataFilesXml;

                           
                            var dataFileNameParam = new SqlParameter();
                            dataFileNameParam.ParameterName = "DataFileName";
                            dataFileNameParam.Direction = System.Data.ParameterDirection.Input;
                            dataFileNameParam.SqlDbType = System.Data.SqlDbType.NVarChar;
                            dataFileNameParam.Value = title;

                            var dataFileCreatedDateParam = new SqlParameter();
                            dataFileCreatedDateParam.ParameterName = "DataFileCreatedDate";
                            dataFileCreatedDateParam.Direction = System.Data.ParameterDirection.Input;
                            dataFileCreatedDateParam.SqlDbType = System.Data.SqlDbType.DateTime;
                            dataFileCreatedDateParam.Value = createdDate;

                            var processCompletionDateParam = new SqlParameter();
                            processCompletionDateParam.ParameterName = "ProcessCompletionDate";
                            processCompletionDateParam.Direction = System.Data.ParameterDirection.Input;
                            processCompletionDateParam.SqlDbType = System.Data.SqlDbType.DateTime;
                            // Calling .Value throws InvalidOperationException when no process has
                            // a completion date, so at least one completed process is required.
                            processCompletionDateParam.Value = processCompletionDate.Value;

                            var dataFileBlobsToCopyParam = new SqlParameter();
                            dataFileBlobsToCopyParam.ParameterName = "DataFileBlobsToCopy";
                            dataFileBlobsToCopyParam.Direction = System.Data.ParameterDirection.Input;
                            dataFileBlobsToCopyParam.SqlDbType = System.Data.SqlDbType.NVarChar;
                            // The ids are de-duplicated, then comma-joined into a single NVarChar.
                            // For example, versions with file ids A, B, A give "A,B".
                            dataFileBlobsToCopyParam.Value = String.Join(",", dataFileBlobsToCopy.Distinct());

                            var supportingDocsBlobsToCopyParam = new SqlParameter();
                            supportingDocsBlobsToCopyParam.ParameterName = "SupportingDocsBlobsToCopy";
                            supportingDocsBlobsToCopyParam.Direction = System.Data.ParameterDirection.Input;
                            supportingDocsBlobsToCopyParam.SqlDbType = System.Data.SqlDbType.NVarChar;
                            supportingDocsBlobsToCopyParam.Value = String.Join(",", supportingDocsBlobsToCopy.Distinct());

                            // Runs Archive_DataFile once for this data file. The solution stays at
                            // the head of the list, so the next pass asks for the same solution
                            // again. The loop moves past that solution only after
                            // GetDataFileIdToArchive returns Guid.Empty for it.
                            int res = finxDbContext.Database.ExecuteSqlCommand(@"exec Archive_DataFile @DataFileId,@ProcessHistoryXml,@DataFileXml, @DataFileName, @DataFileCreatedDate,@ProcessCompletionDate,@DataFileBlobsToCopy,@SupportingDocsBlobsToCopy",
                                                DataFileIdParam, processHistoryXmlParam, dataFileXmlParam, dataFileNameParam, dataFileCreatedDateParam, processCompletionDateParam,dataFileBlobsToCopyParam,supportingDocsBlobsToCopyParam);
                        }
                        else
                        {
                            // Nothing more to archive in this solution. Once the library has no
                            // solutions left, the library itself is dropped, and the run stops
                            // when no libraries remain.
                            Solutions.Remove(processingSoln);
                            if (Solutions.Count == 0)
                            {
                                Libraries.Remove(librariesId);
                                if (Libraries.Count == 0)
                                {
                                    shouldContinue = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // This branch handles a library whose freshly loaded solution list was
                        // empty.
                        Libraries.Remove(librariesId);
                        if (Libraries.Count == 0)
                        {
                            shouldContinue = false;
                        }
                    }
                }
                else
                {
                    // Reached when the library list is empty on entry to a pass, including the
                    // case where no libraries were loaded at all.
                    shouldContinue = false;
                }
            }

            // Always reports Completed with the job's own JobData, no matter how many files were
            // archived. Failures surface only as exceptions thrown above.
            return Task.FromResult(new JobResponse { JobId = jobModel.JobId, status = JobStatus.Completed, JobData = jobModel.JobData, JobMessage = "Job_Completed" });
        }

        Task<JobResponse> IJob.JobCallBack(JobModel jobModel)
        {
            // Throws on every call, so the scheduler must not route callbacks to this job.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Serialises every version, together with its supporting documents, into one XML string
        /// that the procedure receives as DataFileXml.
        /// </summary>
        string CreateDatafileXml(List<MelriTro.SharedInfra.Models.DataFileListItemWithSupporitngDocsDetails> dataFileListItemWithSupporitngDocsDetails)
        {
            string outputXmlString = null;
            XmlDocument document = new XmlDocument();
            // The root DataFiles element gets one DataFile child per version, in list order. An
            // empty list yields just an empty DataFiles root.
            XmlElement element = document.CreateElement("DataFiles");
            foreach (MelriTro.SharedInfra.Models.DataFileListItemWithSupporitngDocsDetails item in dataFileListItemWithSupporitngDocsDetails)
            {
                XmlElement childelement = document.CreateElement("DataFile");
                // Each attribute is named after its property through nameof, so renaming a model
                // property renames the attribute in the archived XML. A null value is written as
                // an empty string. Other values use ToString, so dates and numbers follow the
                // current culture's formatting.
                childelement.SetAttribute(nameof(item.TeamspaceId), item.TeamspaceId == null ? string.Empty : item.TeamspaceId.ToString());
                childelement.SetAttribute(nameof(item.FileId), item.FileId == null ? string.Empty : item.FileId.ToString());
                childelement.SetAttribute(nameof(item.TenantId), item.TenantId == null ? string.Empty : item.TenantId.ToString());
                childelement.SetAttribute(nameof(item.Version), item.Version == null ? string.Empty : item.Version.ToString());
                childelement.SetAttribute(nameof(item.CreatedBy), item.CreatedBy == null ? string.Empty : item.CreatedBy.ToString());
                childelement.SetAttribute(nameof(item.Description), item.Description == null ? string.Empty : item.Description.ToString());
                childelement.SetAttribute(nameof(item.CreatedDate), item.CreatedDate == null ? string.Empty : item.CreatedDate.ToString());
                childelement.SetAttribute(nameof(item.ModifiedBy), item.ModifiedBy == null ? string.Empty : item.ModifiedBy.ToString());
                childelement.SetAttribute(nameof(item.ModifiedDate), item.ModifiedDate == null ? string.Empty : item.ModifiedDate.ToString());
                childelement.SetAttribute(nameof(item.Autorun), item.Autorun == null ? string.Empty : item.Autorun.ToString());
                childelement.SetAttribute(nameof(item.AutoRunAfterReview), item.AutoRunAfterReview == null ? string.Empty : item.AutoRunAfterReview.ToString());
                childelement.SetAttribute(nameof(item.SystemPost), item.SystemPost == null ? string.Empty : item.SystemPost.ToString());
                childelement.SetAttribute(nameof(item.AutoRunTime), item.AutoRunTime == null ? string.Empty : item.AutoRunTime.ToString());
                childelement.SetAttribute(nameof(item.ScriptName), item.ScriptName == null ? string.Empty : item.ScriptName.ToString());
                childelement.SetAttribute(nameof(item.ErrorRows), item.ErrorRows == null ? string.Empty : item.ErrorRows.ToString());
                childelement.SetAttribute(nameof(item.TotalRows), item.TotalRows == null ? string.Empty : item.TotalRows.ToString());
                childelement.SetAttribute(nameof(item.ScriptStoreId), item.ScriptStoreId == null ? string.Empty : item.ScriptStoreId.ToString());
                childelement.SetAttribute(nameof(item.ScriptVersion), item.ScriptVersion == null ? string.Empty : item.ScriptVersion.ToString());
                childelement.SetAttribute(nameof(item.AutoRunStatus), item.AutoRunStatus == null ? string.Empty : item.AutoRunStatus.ToString());
                childelement.SetAttribute(nameof(item.ReviewerId), item.ReviewerId == null ? string.Empty : item.ReviewerId.ToString());
                childelement.SetAttribute(nameof(item.RunnerId), item.RunnerId == null ? string.Empty : item.RunnerId.ToString());
                childelement.SetAttribute(nameof(item.IsLatest), item.IsLatest == null ? string.Empty : item.IsLatest.ToString());
                childelement.SetAttribute(nameof(item.Status), item.Status == null ? string.Empty : item.Status.ToString());
                childelement.SetAttribute(nameof(item.Locked), item.Locked == null ? string.Empty : item.Locked.ToString());
                childelement.SetAttribute(nameof(item.Title), item.Title == null ? string.Empty : item.Title.ToString());
                childelement.SetAttribute(nameof(item.StoreId), item.StoreId == null ? string.Empty : item.StoreId.ToString());
                childelement.SetAttribute(nameof(item.CreatedByDisplayName), item.CreatedByDisplayName == null ? string.Empty : item.CreatedByDisplayName.ToString());
                childelement.SetAttribute(nameof(item.ModifiedByDisplayName), item.ModifiedByDisplayName == null ? string.Empty : item.ModifiedByDisplayName.ToString());
                // FormXml and AttachmentXml are stored as attribute text. SetAttribute escapes
                // their markup characters, so they come back as plain strings and not as nested
                // elements.
                childelement.SetAttribute(nameof(item.FormXml), item.FormXml == null ? string.Empty : item.FormXml.ToString());
                childelement.SetAttribute(nameof(item.AttachmentXml), item.AttachmentXml == null ? string.Empty : item.AttachmentXml.ToString());
                childelement.SetAttribute(nameof(item.PropPromotionValues), item.PropPromotionValues == null ? string.Empty : item.PropPromotionValues.ToString());
                // A SupportingDocuments element is appended to every DataFile, even when it has no
                // Document children. Each document keeps only its FileId, Title and Version.
                XmlElement childOfchildelement = document.CreateElement("SupportingDocuments");
                foreach (MelriTro.SharedInfra.Models.SupportingDocument supportingDocument in item.SupportingDocuments)
                {
                    XmlElement documentElement = document.CreateElement("Document");
                    documentElement.SetAttribute(nameof(supportingDocument.FileId), supportingDocument.FileId == null ? string.Empty : supportingDocument.FileId.ToString());
                    documentElement.SetAttribute(nameof(supportingDocument.Title), supportingDocument.Title == null ? string.Empty : supportingDocument.Title.ToString());
                    documentElement.SetAttribute(nameof(supportingDocument.Version), supportingDocument.Version == null ? string.Empty : supportingDocument.Version.ToString());
                    childOfchildelement.AppendChild(documentElement);
                }

                childelement.AppendChild(childOfchildelement);
                element.AppendChild(childelement);
            }
            document.AppendChild(element);
            // OuterXml returns the markup without an XML declaration, because none was added to
            // the document.
            outputXmlString = document.OuterXml;
            return outputXmlString;
        }

    }
}
