/*
 * Copies the attachments bound to the current workflow item either into a folder on disk or onto
 * another process's data file. OnWorkFlowEvent reads the directory, binding, targetprocessid and
 * targetbinding arguments and fetches the attachments for the binding through
 * GetBindingAttachments. It then takes one route: the directory when one is given, otherwise the
 * target process when both target arguments are set. Missing or invalid arguments throw a
 * FinxException.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelriTro.DAL.Entities;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models.WF;
using MelriTro.Workflow.Shared;

namespace MelriTro.Plugins
{
   public class CopyAttachmentPlugin : PluginCommon, IWFPluginAction
    {
        public CopyAttachmentPlugin(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<CopyDocumentPlugin>(loggerFactory);
        }

        ILogger logger;
        /// <summary>
        /// This overload returns true without reading theXml; the copying is done by the
        /// parameterless OnWorkFlowEvent.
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

            Hashtable h = ParseArguments(arguments, true);
            string CopyFocusToDirectory = ArgString(h, "directory");
            string SourceDocumentLibraryBinding = ArgString(h, "binding");

            string TargetProcessId = ArgString(h, "targetprocessid");
            string TargetProcessBinding = ArgString(h, "targetbinding");

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Directory: {0}", CopyFocusToDirectory);
                logger.LogDebug("binding: {0}", SourceDocumentLibraryBinding);
                logger.LogDebug("targetprocessid: {0}", TargetProcessId);
                logger.LogDebug("targetbinding: {0}", TargetProcessBinding);
            }
            // The binding is required on both routes because it selects which attachments of
            // ItemId are copied.
            if (String.IsNullOrEmpty(SourceDocumentLibraryBinding))
            {
                logger.LogError("Missing binding parameter in copy attachment plugin");
                throw new FinxException("CopyAttachment_Binding_Parameter_Missing", "Missing binding parameter in copy attachment plugin");
            }

            List<SupportingDocumentWithFileEnt> bindingFileInfo = GetBindingAttachments(ItemId, SourceDocumentLibraryBinding);

            // A directory argument takes precedence, so when it is set the target process
            // arguments are ignored.
            if (!string.IsNullOrEmpty(CopyFocusToDirectory))
            {
                if (!Directory.Exists(CopyFocusToDirectory))
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(CopyFocusToDirectory);
                }

                string directoryFullPath = Path.GetFullPath(CopyFocusToDirectory);
                // The trailing separator keeps the prefix check exact; without it, /data/out would
                // also match /data/outside/x.
                string directoryPrefix = directoryFullPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                    ? directoryFullPath
                    : directoryFullPath + Path.DirectorySeparatorChar;

                foreach (var fileInfoEach in bindingFileInfo)
                {
                    byte[] bindXMLContent = fileInfoEach.FileContent;
                    string strLibraryName = fileInfoEach.Title;
                    logger.LogDebug("SupportingDocument Name: {0} ", strLibraryName);
                    // Example: directory /data/out with title a.pdf resolves to /data/out/a.pdf
                    // and passes. The title ../a.pdf resolves to /data/a.pdf, fails the prefix
                    // check and throws, and files written before the throw stay on disk.
                    string targetFilePath = Path.GetFullPath(Path.Combine(directoryFullPath, strLibraryName));
                    if (!targetFilePath.StartsWith(directoryPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        logger.LogError("Invalid attachment name in copy attachment plugin: {0}", strLibraryName);
                        throw new FinxException("CopyAttachment_Invalid_FileName", "Invalid attachment name in copy attachment plugin");
                    }
                    WriteFileBinary(targetFilePath, bindXMLContent);
                }
            }
            else if (!string.IsNullOrEmpty(TargetProcessId) && !string.IsNullOrEmpty(TargetProcessBinding))
            {
                //Prepare Binding
                TargetProcessBinding = TargetProcessBinding.Contains("/") ? TargetProcessBinding.Substring(TargetProcessBinding.LastIndexOf("/") + 1) : TargetProcessBinding;
                // Example: my:group1/my:attach keeps the part after the last slash, my:attach; a
                // bare attach becomes my:attach; MY:attach is kept as is because the prefix test
                // ignores case.
                TargetProcessBinding = TargetProcessBinding.StartsWith("my:", StringComparison.InvariantCultureIgnoreCase) ? TargetProcessBinding : $"my:{TargetProcessBinding}";
                var targetProcess = Guid.Empty;
                if (Guid.TryParse(TargetProcessId, out targetProcess))
                {
                    var targetProcessGetTask = System.Threading.Tasks.Task.Run(async () => {
                        return await processService.GetProcess(targetProcess);
                    });

                    // Blocks on the lookup; the target's DataFileId is where the copies are
                    // attached.
                    WFProcessModel wfTargetProcess = targetProcessGetTask.Result;

                    // Each attachment is sent under the one target binding with its original title
                    // and bytes.
                    List<FormAttachmentFile> filesToAdd = new List<FormAttachmentFile>();

                    foreach (var fileInfoEach in bindingFileInfo)
                    {
                        var targetCopy = new FormAttachmentFile();

                        targetCopy.Binding = TargetProcessBinding;
                        targetCopy.FileName = fileInfoEach.Title;
                        targetCopy.FileData = fileInfoEach.FileContent;

                        filesToAdd.Add(targetCopy);
                    }

                    var copyDocLibTask = System.Threading.Tasks.Task.Run(async () => {
                        await dataFileService.AddFormItemAttachments(
                            wfTargetProcess.DataFileId,
                            filesToAdd,
                            new List<string>());
                    });

                    // Waits so the plugin returns only after the attachments are added; a failure
                    // surfaces as an AggregateException.
                    copyDocLibTask.Wait();
                }
                else
                {
                    // The targetprocessid argument must parse as a Guid, otherwise the plugin
                    // stops here.
                    logger.LogError("process Id not correct " + TargetProcessId);
                    throw new FinxException("CopyAttachment_Invalid_ProcessId", "Invalid Process Id in copy attachment plugin");
                }
            }
            else
            {
                // Reached when no directory is given and at least one of the two target arguments
                // is empty.
                logger.LogError("Invalid Parameters in copy attachment plugin");
                throw new FinxException("CopyAttachment_Invalid_Parameter", "Invalid Parameters in copy attachment plugin");
            }

            logger.LogDebug("Exiting");
            return true;
        }
    }
}
