/*
 * Attaches files to the current workflow item's form under a target control binding. The files
 * come either from a file path in the step arguments or from the attachments of another process's
 * data file. The parameterless OnWorkFlowEvent reads the parsed arguments and builds a list of
 * FormAttachmentFile objects, and ReadFileBinary supplies the bytes in the path case. The list
 * goes to dataFileService.AddFormItemAttachments for ItemId in one call. The path case wins when
 * both argument sets are present, and the step logs and throws a FinxException when neither set is
 * complete or the process id does not parse.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models.WF;
using MelriTro.DAL.Entities;
using MelriTro.EmailService;
using MelriTro.Workflow.Shared;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;

namespace MelriTro.Plugins
{
    public class AddAttachmentPlugin : PluginCommon, IWFPluginAction

    {
        private ILogger logger;
        public AddAttachmentPlugin(
              ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            this.logger = new Logger<CopyDocumentPlugin>(loggerFactory);
        }

        /// <summary>
        /// The XML overload does no work and reports success; the attachment logic lives only in
        /// the parameterless overload.
        /// </summary>
        public override bool OnWorkFlowEvent(string theXml)
        {
            return true;
        }

        public bool OnWorkFlowEvent()
        {
            Hashtable parameters;
            // The keys read below are file, controlbinding, sourcebinding and sourceprocessid; a
            // key that is absent comes back from the Hashtable as null.
            parameters = ParseArguments(arguments, true);
            string filenames = (string)parameters["file"];
            string binding = (string)parameters["controlbinding"];
            string sourcebinding = (string)parameters["sourcebinding"];
            string sourceprocessid = (string)parameters["sourceprocessid"];
            var files = new System.Collections.ArrayList();
            

            // Keeps only the segment after the last slash, so "my:group/my:attach" becomes
            // "my:attach"; a binding without a slash passes unchanged.
            binding = binding.Contains("/") ? binding.Substring(binding.LastIndexOf("/") + 1) : binding;

            if (string.IsNullOrEmpty(binding))
            {
                logger.LogError("Missing binding parameter in copy attachment plugin");
                throw new FinxException("AddAttachment_Binding_Parameter_Missing", "Missing binding parameter in copy attachment plugin");
            }

            if(!string.IsNullOrEmpty(filenames))
            {
                // Only one path is taken from the arguments, so the loop below runs once.
                files.Add(filenames);               
                var filesToAdd = new List<FormAttachmentFile>();
                for (int i = 0, count = files.Count; i < count; i++)
                {
                    byte[] filedata=null;
                    string filename = null;

                    // get the file name
                    filenames = (string)files[i];

                    filedata = ReadFileBinary(filenames);
                    var fileinfo = new System.IO.FileInfo(filenames);
                    // FileInfo.Name drops the directory, so a path ending in "in/report.pdf" is
                    // stored as "report.pdf".
                    filename = fileinfo.Name;

                    var fileToAdd = new FormAttachmentFile();
                    fileToAdd.Binding = binding;
                    fileToAdd.FileName = filename;
                    fileToAdd.FileData = filedata;
                    filesToAdd.Add(fileToAdd);
                }

                // Task.Run followed by Wait blocks the synchronous workflow step until the async
                // upload finishes; a failure surfaces from Wait as an AggregateException.
                var taskObj = Task.Run(async () =>
                {
                    await dataFileService.AddFormItemAttachments(this.ItemId, filesToAdd, new List<string>());
                });
                taskObj.Wait();
            }
            else if(!string.IsNullOrEmpty(sourcebinding) && !string.IsNullOrEmpty(sourceprocessid))
            {
                // Source bindings are matched with the "my:" prefix, which is added when absent:
                // "attach" becomes "my:attach", while "MY:attach" is kept as it is because the
                // check ignores case.
                sourcebinding = sourcebinding.StartsWith("my:", StringComparison.InvariantCultureIgnoreCase) ? sourcebinding : "my:" + sourcebinding;
                var processId = Guid.Empty;
                if(Guid.TryParse(sourceprocessid,out processId))
                {
                    var getProcessTask = Task.Run<WFProcessModel>(async () =>
                    {
                        return await processService.GetProcess(processId);
                    });

                    var process = getProcessTask.Result;
                    // Attachments are read from the source process's data file, and each one is
                    // filed again under the target binding with its Title as the file name.
                    var fileAttachments = GetBindingAttachments(process.DataFileId, sourcebinding);
                    var filesToAdd = new List<FormAttachmentFile>();

                    foreach (SupportingDocumentWithFileEnt sourceFile in fileAttachments)
                    {
                        var fileToAdd = new FormAttachmentFile();
                        fileToAdd.Binding = binding;
                        fileToAdd.FileName = sourceFile.Title;
                        fileToAdd.FileData = sourceFile.FileContent;
                        filesToAdd.Add(fileToAdd);
                    }

                    var taskObj = Task.Run(async () =>
                    {
                        await dataFileService.AddFormItemAttachments(this.ItemId, filesToAdd, new List<string>());
                    });
                    taskObj.Wait();
                }
                else
                {
                    logger.LogError("process Id not correct " + sourceprocessid);
                    throw new FinxException("AddAttachment_Invalid_ProcessId", "Invalid Process Id in copy attachment plugin");
                }
            }
            else
            {
                logger.LogError("Invalid Parameters in copy attachment plugin");
                throw new FinxException("AddAttachment_Invalid_Parameter", "Invalid Parameters in copy attachment plugin");
            }
            return true;
        }        

        /// <summary>
        /// Reads a whole file into memory; the length is cast to int, so a file longer than
        /// int.MaxValue bytes does not fit this buffer.
        /// </summary>
        public static byte[] ReadFileBinary(string theFilename)
        {
            System.IO.FileStream streamObj = null;
            byte[] returnValue = null;
            try
            {
                int fileLength = (int)new System.IO.FileInfo(theFilename).Length;
                returnValue = new byte[fileLength];

                streamObj = System.IO.File.OpenRead(theFilename);
                int offset = 0;
                while (fileLength > 0)
                {
                    // Read may return fewer bytes than asked, so the loop advances offset and
                    // shrinks the remainder: for a 10-byte file, a first read of 6 leaves offset 6
                    // and 4 bytes still to read.
                    var readCnt = streamObj.Read(returnValue, offset, fileLength);
                    offset += readCnt;
                    fileLength -= readCnt;
                }
            }
            finally
            {
                // The finally block closes the stream even when sizing or reading throws.
                if (streamObj != null) { streamObj.Close(); }
            }
            return returnValue;
        }
    }
}
