/*
 * Copies a workflow item's stored data file, its supporting documents, or both into a directory on
 * disk. The parameterless OnWorkFlowEvent reads the step arguments and makes sure the target
 * directory exists. It then loads the item's data file and supporting-file ids through
 * dataFileService, fetches the supporting document contents, and writes the chosen set with
 * WriteFileBinary. Supporting document names are made unique against files already in the
 * directory by adding numeric suffixes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.DAL.Entities;
using MelriTro.EmailService;
using MelriTro.FR.Constant;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.UG;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;

namespace MelriTro.Plugins
{
    public class CopyDocumentPlugin : PluginCommon, IWFPluginAction
    {
        private ILogger logger;

        public CopyDocumentPlugin(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<CopyDocumentPlugin>(loggerFactory);
        }

        /// <summary>
        /// This overload ignores the XML it is given and reports success without copying anything.
        /// Copying happens only in the parameterless overload.
        /// </summary>
        public override bool OnWorkFlowEvent(string theXml)
        {
            return true;
        }

        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("List Guid: " + listId.ToString());
                logger.LogDebug("Item Id: " + ItemId.ToString());
            }

            Hashtable H = ParseArguments(this.arguments, true);

            String theDirectory = ArgString(H, "directory");

            String dataFileName = ArgString(H, "datafilename");

            string IncludeItem = ArgString(H, "includeitem");

            String supportingFileName = ArgString(H, "supportingfilename");

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Directory: {0}", theDirectory);
                logger.LogDebug("DataFile Name: {0}", dataFileName);
                logger.LogDebug("IncludeItem: {0}", IncludeItem);
                logger.LogDebug("supportingfilename: {0}", supportingFileName);
            }

            // Only a null directory is rejected. The check runs before any file service call, so a
            // step without a directory fails without fetching content.
            if (theDirectory == null)
            {
                logger.LogError("Missing directory parameter in copy document plugin");

                throw new FinxException("CopyDocument_Directory_Parameter_Missing", "Missing directory parameter in copy document plugin");
            }

            if (!Directory.Exists(theDirectory))
            {
                Directory.CreateDirectory(theDirectory);
            }


            // Blocks on the asynchronous lookup. Only the first data file of the projection is
            // copied, and its SupportingFiles list supplies the ids fetched below.
            var dfProj = (DataFileProjectionEnt)dataFileService.GetDataFileByIdAsync(this.finxContext, this.listId, this.ItemId).Result;
            var dataFile = dfProj.DataFile.FirstOrDefault();
            var files = dfProj.SupportingFiles;

            // An item with no data file is an error even when only supporting documents were
            // requested.
            if (dataFile == null)
            {
                logger.LogError("File not found with Id: {0}", this.ItemId);
                throw new FinxException("File_NotFound", "Files not found");
            }

            byte[] fileContent = dataFile.FileContent;
            string newDataFileName = null;

            #region newdatafilename
            // The stored title's extension is always kept. With datafilename "report" and title
            // "scan.pdf", ChangeExtension gives "report.pdf". With "report.v2" a dot is found, so
            // the extension is appended, giving "report.v2.pdf".
            if (!String.IsNullOrEmpty(dataFileName))
            {
                var extension = Path.GetExtension(dataFile.Title);
                newDataFileName = dataFileName;
                var newVersionNumberIndex = newDataFileName.LastIndexOf('.');
                if (newVersionNumberIndex == -1)
                {
                    newDataFileName = Path.ChangeExtension(newDataFileName, extension);
                }
                else
                {
                    newDataFileName += extension;
                }
            }
            else
            {
                newDataFileName = Path.GetFileName(dataFile.Title);
            }
            #endregion
            #region get document file count

            logger.LogDebug("DataFile Name: {0} ", newDataFileName);
            List<Guid> FileIds = new List<Guid>();
            FileIds.AddRange(files.Select(x => x.FileId).ToList());
            // Supporting documents are fetched in every mode. The first Result waits for the task,
            // and the second reads the service response's Result property, cast to the document
            // list.
            var supportingfIles = Task.Run(async () => await dataFileService.GetDataFileSupportingDoc(FileIds));
            List<SupportingDocumentWithFileEnt> supportingDocument = supportingfIles.Result.Result as List<SupportingDocumentWithFileEnt>;

            #endregion

            // Any includeitem value other than this constant or the combined one, including a
            // missing argument, takes the else branch and writes supporting documents only.
            if (IncludeItem == WorkflowConstants.DataFile)
            {
                WriteFileBinary(Path.Combine(theDirectory, newDataFileName), fileContent);
            }
            else
            {
                if (IncludeItem == WorkflowConstants.BothDataFileAndSupportingDocument)
                {
                    WriteFileBinary(Path.Combine(theDirectory, newDataFileName), fileContent);
                }

                // One counter serves all supporting documents in this run, so suffixes keep rising
                // across files rather than restarting at 1.
                int fileNameCounter = 1;
                foreach (var fileInfo in supportingDocument)
                {
                    fileContent = fileInfo.FileContent;
                    string newFileName = string.Empty;
                    // With an override, every document gets the same base name plus its own
                    // extension, so later documents depend on the collision loop. For "attach" and
                    // two PDFs this gives attach.pdf, then attach_1.pdf.
                    if (!String.IsNullOrEmpty(supportingFileName))
                    {

                        newFileName = supportingFileName;
                        var extension = Path.GetExtension(fileInfo.FileName);
                        newFileName += extension;
                    }
                    else
                    {
                        newFileName = Path.GetFileName(fileInfo.FileName);
                    }

                    logger.LogDebug("SupportingDocument Name: {0} ", newFileName);

                    logger.LogDebug("DataFile Name: {0} ", dataFileName);

                    string path = string.Empty;
                    path = Path.Combine(theDirectory, newFileName);

                    // Each pass strips the current extension, adds "_" and the counter, and
                    // re-adds the source extension. An existing scan.pdf yields scan_1.pdf; if
                    // that also exists, the next pass gives scan_1_2.pdf. The data file gets no
                    // such check.
                    while (System.IO.File.Exists(path))
                    {

                        var extension = Path.GetExtension(fileInfo.FileName);
                        newFileName = Path.GetFileNameWithoutExtension(newFileName);
                        string versionNumber = "_" + fileNameCounter.ToString();
                        fileNameCounter = fileNameCounter + 1;
                        newFileName += versionNumber;
                        newFileName += extension;

                        logger.LogDebug("New SupportingDocument Name: {0} ", newFileName);

                        path = string.Empty;
                        path = Path.Combine(theDirectory, newFileName);

                    }
                    WriteFileBinary(Path.Combine(theDirectory, newFileName), fileContent);
                }
            }



            logger.LogDebug("Exiting");

            return true;

        }

    }
}
