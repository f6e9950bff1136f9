/*
 * Renders the history of workflow processes as one XML string for offline use.
 * CreateofflineHistory walks each process's assignments and keeps those that
 * IsValidForShowingInHistory accepts and that are either finished per isCompletedAssignment or
 * reassigned. It then attaches the latest data file and its supporting documents. Both filters
 * look up the assignment's activity definition by InternalTag in the process definition, so each
 * assignment's tag is expected to match one definition.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Interfaces;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;

namespace MelriTro.Workflow
{
    public class WFProcessHelper
    {

        private readonly ILogger<WFProcessHelper> logger = null;

        public WFProcessHelper()
        {
        }

        /// <summary>
        /// Builds one XML string with a TalberenHistory root holding one ProcessDetails element per
        /// process, in list order. Exceptions are rethrown unchanged.
        /// </summary>
        public static string CreateofflineHistory(List<WFProcessModel> pobjWorkflowProcesses, List<DataFileListItemWithSupporitngDocsDetails> dataFileListItems)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlElement historyEle = doc.CreateElement("TalberenHistory");
                XmlElement elem;

                // With an empty process list the root element is never attached, so the returned
                // string is empty.
                foreach (WFProcessModel workflowProcess in pobjWorkflowProcesses)
                {
                    var processName = workflowProcess.Name;
                    var processCreationDate = workflowProcess.CreationDate.ToString();
                    var processCompletionDate = workflowProcess.CompletionDate.ToString();
                    var comments = workflowProcess.Note;
                    var disposition = workflowProcess.Status;

                    elem = doc.CreateElement("ProcessDetails");
                    elem.SetAttribute("ProcessName", processName);
                    elem.SetAttribute("ProcessType", workflowProcess.ProcessDataItemType.ToString());
                    elem.SetAttribute("ProcessCreationDate", processCreationDate);
                    elem.SetAttribute("ProcessCompletionDate", processCompletionDate);
                    elem.SetAttribute("Note", comments);
                    elem.SetAttribute("Disposition", ((int)disposition).ToString());


                    // Each entry is cast to WFAssignmentModel; an AssignmentDetails element is
                    // created for every entry but appended only when it passes the filter.
                    foreach (var assigmnent in workflowProcess._WFAssignment)
                    {
                        var asignmentEle = doc.CreateElement("AssignmentDetails");
                        var objCurrentAssignment = (WFAssignmentModel)assigmnent;
                        // Example: a ReAssigned assignment on a Loop activity is written even
                        // though isCompletedAssignment returns false for it.
                        if (IsValidForShowingInHistory(objCurrentAssignment) &&
                            (isCompletedAssignment(objCurrentAssignment) || objCurrentAssignment.Status == WFAssignmentState.ReAssigned))
                        {
                            var assignee = objCurrentAssignment.Actor;
                            asignmentEle.SetAttribute("Assignee", assignee);
                            // FirstOrDefault followed by .Name needs a matching definition; with
                            // none, a NullReferenceException is thrown and the catch rethrows it,
                            // so the whole build fails.
                            var taskName = (workflowProcess.WFProcDefModel.WFActivityDef.Where(x => x.InternalTag == objCurrentAssignment.InternalTag)).FirstOrDefault().Name;
                            asignmentEle.SetAttribute("TaskName", taskName);
                            var status = objCurrentAssignment.Status.ToString();
                            asignmentEle.SetAttribute("Status", objCurrentAssignment.Status.ToString());
                            asignmentEle.SetAttribute("Comments", objCurrentAssignment.Note);
                            asignmentEle.SetAttribute("AssignedDate", objCurrentAssignment.AssignedDate.ToString());
                            asignmentEle.SetAttribute("ReviewDate", objCurrentAssignment.ReviewDate.ToString());
                            asignmentEle.SetAttribute("CompletionDate", objCurrentAssignment.CompletedDate.ToString());
                            elem.AppendChild(asignmentEle);
                        }

                    }

                    // The latest file is chosen from the shared list, not per process, so every
                    // ProcessDetails element gets the same DataFile and SupportingDocuments; if
                    // several items are marked latest, the first one wins.
                    var latestFileDetails = dataFileListItems.Where(x => x.IsLatest).FirstOrDefault();

                    if (latestFileDetails != null)
                    {
                        var dataFile = elem.OwnerDocument.CreateElement("DataFile");
                        dataFile.SetAttribute("Id", latestFileDetails.FileId.ToString());
                        dataFile.SetAttribute("Title", latestFileDetails.Title);
                        elem.AppendChild(dataFile);

                        var supportDocs = elem.OwnerDocument.CreateElement("SupportingDocuments");
                        foreach (var item in latestFileDetails.SupportingDocuments)
                        {
                            var doc1 = elem.OwnerDocument.CreateElement("Document");
                            doc1.SetAttribute("Id", item.FileId.ToString());
                            doc1.SetAttribute("Title", item.Title);
                            supportDocs.AppendChild(doc1);
                        }
                        elem.AppendChild(supportDocs);
                    }


                    historyEle.AppendChild(elem);
                    // Appending the root inside the loop does no harm on later passes:
                    // XmlNode.AppendChild first detaches a node already in the tree, so the
                    // document keeps a single root.
                    doc.AppendChild(historyEle);
                }

                return doc.OuterXml;
            }
            catch
            {
                throw;
            }
        }



        /// <summary>
        /// Approved, Rejected, Cancelled and Completed count as finished; every other state returns
        /// false.
        /// </summary>
        public static bool isCompletedAssignment(WFAssignmentModel objCurrentAssignment)
        {
            bool completedAssignment = false;
            if (objCurrentAssignment.Status == WFAssignmentState.Approved
                || objCurrentAssignment.Status == WFAssignmentState.Rejected
                || objCurrentAssignment.Status == WFAssignmentState.Cancelled)
            {
                completedAssignment = true;
            }
            if (objCurrentAssignment.Status == WFAssignmentState.Completed)
            {
                completedAssignment = true;
            }
            return completedAssignment;
        }

        /// <summary>
        /// The definition is taken from the assignment's own WFProcess, not from the caller's
        /// process object, and it must exist or a NullReferenceException follows.
        /// </summary>
        public static bool IsValidForShowingInHistory(WFAssignmentModel pobjWFAssignment)
        {
            bool result = false;

            WFActivityDefModel objActivityDef;
            objActivityDef = pobjWFAssignment.WFProcess.WFProcDefModel.WFActivityDef.Where(x => x.InternalTag == pobjWFAssignment.InternalTag)
                .FirstOrDefault();

            // Because && binds tighter than ||, the BlockID == -1 test applies only to Activity:
            // Notification and Loop pass for any block, while an Activity with BlockID 3 fails.
            if (objActivityDef.Type == WFActivityType.Notification || objActivityDef.Type == WFActivityType.Loop || objActivityDef.Type == WFActivityType.Activity && objActivityDef.BlockID == -1)
            {
                result = true;
            }
            return result;
        }

    }
}
