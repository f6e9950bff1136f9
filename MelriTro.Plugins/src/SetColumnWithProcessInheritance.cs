/*
 * Finds the process whose definition name matches the processname argument, looking at the running
 * process, then at its direct children or up its chain of ancestors as processtype asks, and runs
 * SetColumn on that process's document. OnWorkFlowEvent parses the arguments and strips the two
 * routing keys. Each match stores its document, library and process ids in the the* fields, which
 * CallSetColumnPlugin then copies onto a new SetColumn. The throwException flag decides at the end
 * whether a missing match fails the run.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Shared;
using System.Collections.Generic;
using System.IO;

namespace MelriTro.Plugins
{
    /// <summary>
    /// Runs SetColumn against the document of a named process found by process definition name: the
    /// current process, a child process or an ancestor process, chosen by the processtype argument.
    /// </summary>
    public class SetColumnWithProcessInheritance : PluginCommon, IWFPluginAction
    {
        private ILogger logger = null;
        /// <summary>
        /// Holds the arguments handed to SetColumn. These are the raw arguments unless a non-empty
        /// processname is given; in that case they are rebuilt without the routing keys.
        /// </summary>
        private string theArguments;
        /// <summary>
        /// Set once a processname is given and cleared when a matching process is found; if still
        /// set at the end, the run fails.
        /// </summary>
        private bool throwException = false;
        /// <summary>
        /// These ids are overwritten by whichever search step matches, and read only by
        /// CallSetColumnPlugin, so each call uses the most recent match.
        /// </summary>
        private Guid theItemId = Guid.Empty;
        private string theListName = null;
        private Guid theListId = Guid.Empty;
        private Guid theProcessId = Guid.Empty;
        /// <summary>
        /// These flags gate the child and parent searches. A match on the current process clears
        /// both, and the parent flag also ends the ancestor loop.
        /// </summary>
        private bool isParentProcessAvailable = true;
        private bool isChildProcessAvailable = true;
        SharedInfra.Constant.LibraryType LibraryType = SharedInfra.Constant.LibraryType.All;

        public SetColumnWithProcessInheritance(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            logger = new Logger<CopyDocumentPlugin>(loggerFactory);
        }

        public bool OnWorkFlowEvent()
        {
            this.logger.LogDebug("Entering");

            if (this.logger.IsEnabled(LogLevel.Debug))
            {
                this.logger.LogDebug("AppDomain.BaseDirectory: '{0}'", AppDomain.CurrentDomain.BaseDirectory);
                this.logger.LogDebug("Site Url: " + relativeURL);
                this.logger.LogDebug("Host: " + hostName);
                this.logger.LogDebug("Web Guid: " + webId);
                this.logger.LogDebug("List Name: " + listName);
                this.logger.LogDebug("List Guid: " + listId.ToString());
                this.logger.LogDebug("Item Id: " + ItemId.ToString());
                this.logger.LogDebug("Arguments: {0}", arguments);
            }

            theArguments = this.arguments;
            var values = ParseArguments(arguments, true);

            // The processname argument is required, because ToString on a missing entry throws.
            var processName = values["processname"].ToString();

            this.logger.LogDebug("ProcessName: {0}", processName);

            // Convert.ToString turns a missing entry into an empty string. With no processtype,
            // only the current-process check below can match.
            string processType = Convert.ToString(values["processtype"]);

            // The processname and processtype keys are removed and the rest is rebuilt as
            // "key=value,..." for SetColumn. For "processname=A,processtype=parent,Title=x", it
            // passes "Title=x".
            if (processName != null && processName.Length > 0)
            {
                this.throwException = true;

                //workflow taking address should be trimed after processname argument
                var writer = new StringWriter();
                // Stays false until the first pair is written, so a comma goes before every pair
                // except the first.
                bool firstcomma = false;

                foreach (var key in values.Keys)
                {
                    if ((string)key != "processname" && (string)key != "processtype")
                    {
                        if (firstcomma)
                        {
                            writer.Write(",");
                        }
                        writer.Write(key);
                        writer.Write("=");
                        // Each value is written as its object text with no quoting. A value
                        // containing a comma would therefore split into extra arguments when
                        // SetColumn parses them again.
                        writer.Write(values[key]);
                        firstcomma = true;
                    }
                }

                writer.Close();
                theArguments = writer.ToString();
            }

            SharedInfra.Constant.ProcessDataItemType lType = SharedInfra.Constant.ProcessDataItemType.All;
            this.logger.LogDebug("About to get current process with processid: {0}", processId);

            Task<WFProcessModel> task;

            // Blocks on the async lookup; currentProcess is later reassigned while walking up to
            // ancestors.
            task = Task.Run<WFProcessModel>(async () => await this.processService.GetRunningProcess(processId));

            WFProcessModel currentProcess = task.Result;
            string processDefinitionName = currentProcess.DefName;

            this.logger.LogDebug("Current Processname: {0}", processDefinitionName);


            //if current process is the provided process name then need not have to go to for process inheritance
            if (processDefinitionName == processName)
            {
                // A match on the running process uses its own document and skips the child and
                // parent searches.
                theItemId = currentProcess.DataFileId;
                theListId = currentProcess.SolutionId_LibraryId;
                theProcessId = currentProcess.ID;
                // Converts through the member name, so LibraryType gets the value with the same
                // name. If the name does not parse, TryParse sets the enum's default value.
                Enum.TryParse(currentProcess.ProcessDataItemType.ToString(), out LibraryType);
                this.throwException = false;
                this.isParentProcessAvailable = false;
                this.isChildProcessAvailable = false;

                this.CallSetColumnPlugin();
            }

            // check the child process
            if (processType.ToLower() == "child" && this.isChildProcessAvailable)
            {
                this.logger.LogDebug("About to get the child process with parentprocessid: {0}", currentProcess.ID);

                // Only direct children of the running process are fetched; grandchildren are not
                // searched.
                var task1 = Task.Run<List<WFProcessModel>>(async () => await this.processService.GetChildProcess(currentProcess.ID));
                var childProcesses = task1.Result;

                foreach (var childProcess in childProcesses)
                {
                    // Every child with a matching definition name triggers its own SetColumn run.
                    // Two matching children are both updated, and a failure in one stops the rest.
                    if (processName == childProcess.DefName)
                    {
                        Enum.TryParse(childProcess.ProcessDataItemType.ToString(), out LibraryType);
                        theItemId = childProcess.DataFileId;
                        theListId = childProcess.SolutionId_LibraryId;
                        theProcessId = childProcess.ID;
                        lType = childProcess.ProcessDataItemType;
                        this.throwException = false;

                        this.CallSetColumnPlugin();

                    }
                }
            }

            // invoke the plugin for parent process
            if (processType.ToLower() == "parent" && this.isParentProcessAvailable)
            {
                // Walks up one ancestor per pass. For a running process C with parent B and
                // grandparent A, and processname=A, the first pass loads B, which does not match,
                // so currentProcess becomes B. The second pass loads A, which matches, runs
                // SetColumn and stops.
                while (this.isParentProcessAvailable)
                {
                    this.logger.LogDebug("About to get parent process with processid: {0}", currentProcess.ParentProcessId.Value);

                    Task<WFProcessModel> task1;

                    task1 = Task.Run<WFProcessModel>(async () => await this.processService.GetProcess(currentProcess.ParentProcessId.Value, 0));

                    var parentProcess = task1.Result;

                    if (parentProcess != null)
                    {
                        processDefinitionName = parentProcess.DefName;

                        if (processDefinitionName == processName)
                        {
                            Enum.TryParse(parentProcess.ProcessDataItemType.ToString(), out LibraryType);
                            theItemId = parentProcess.DataFileId;
                            theListId = parentProcess.SolutionId_LibraryId;
                            theProcessId = parentProcess.ID;
                            lType = parentProcess.ProcessDataItemType;
                            this.throwException = false;
                            this.isParentProcessAvailable = false;

                            this.CallSetColumnPlugin();
                        }
                        else
                        {
                            // Moving up makes the next pass fetch this process's parent.
                            currentProcess = parentProcess;
                        }
                    }
                    else
                    {
                        // When no further parent is found, the loop ends without a match and
                        // throwException keeps its value.
                        this.isParentProcessAvailable = false;
                    }
                }
            }

            // throw exception if given process were not found
            if (this.throwException)
            {
                // Reached when a processname was given but no process of that definition matched,
                // including when processtype named no search.
                throw new FinxException("Plugin_SetColumnWithProcessInheritance_NoRunningProcess", string.Format("Plugin SetColumnWithProcessInheritance NoRunningProcess {0}", processName));
            }

            return true;
        }

        /// <summary>
        /// Builds a fresh SetColumn for the chosen process's document; the target fields are filled
        /// in by whichever search step found the match.
        /// </summary>
        private void CallSetColumnPlugin()
        {
            // A new SetColumn per match gives each run an empty symbol table. Reusing one instance
            // would make its duplicate-key Add throw on the second run.
            SetColumn setColumn = new SetColumn(this.loggerFactory, finxContext);
            setColumn.arguments = theArguments;
            setColumn.assignmentId = assignmentId;
            setColumn.hostName = hostName;
            setColumn.ItemId = theItemId;
            setColumn.listId = theListId;
            setColumn.listName = theListName;
            setColumn.processId = theProcessId;
            setColumn.relativeURL = relativeURL;
            setColumn.webId = webId;
            // StoreId takes the library id of the chosen process, like listId.
            setColumn.StoreId = theListId;
            setColumn.librarytype = LibraryType;
            setColumn.filePropertiesService = filePropertiesService;
            setColumn.userService = userService;

            if (this.logger.IsEnabled(LogLevel.Debug))
            {
                this.logger.LogDebug("Arguments: {0}", theArguments);
                this.logger.LogDebug("ItemId: {0}", setColumn.ItemId);
                this.logger.LogDebug("listId: {0}", setColumn.listId);
                this.logger.LogDebug("listName: {0}", setColumn.listName);
                this.logger.LogDebug("theProcessId: {0}", setColumn.processId);
                this.logger.LogDebug("StoreId: {0}", setColumn.listId);
                this.logger.LogDebug("librarytype: {0}", LibraryType);
            }

            // The boolean result of the update is not checked here, but exceptions from SetColumn
            // propagate and end the whole search.
            setColumn.OnWorkFlowEvent();
        }
    }
}
