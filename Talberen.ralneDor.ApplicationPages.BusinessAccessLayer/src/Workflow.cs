/*
 * Queries a SharePoint site's workflow web service for its version and for task rows, and copies
 * matching rows into DataTables the caller supplies. Each public method builds a new service proxy
 * at the site URL plus /_vti_bin/wfservices.asmx and calls it inside
 * SPSecurity.RunWithElevatedPrivileges. The task methods read only the first table of the returned
 * DataSet. Results leave each elevated delegate either through captured local variables or as rows
 * added to the caller's tables, so those tables must already have the expected columns. Two
 * methods keep a row when its status equals a localized resource string and its actor matches the
 * given user; the third keeps rows whose context equals the site's web ID.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Linq.Expressions;
using Microsoft.SharePoint;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;
using Talberen.ralneDor.ApplicationPages.Common;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    ///     Workflow related functions to test connection and read workflow tasks.
    /// </summary>
    public class Workflow
    {

        /// <summary>
        /// Test workflow connection 
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        public ArrayList TestConnection(string pstrSiteURL)
        {
           
            // The returned list always has three entries in this order: a success flag (bool), an
            // error message (string, empty on success) and the workflow version (string, empty
            // unless the service call returned).
            ArrayList arrRetunVals;
            string strReturnMessage;
            SPSecurity.CodeToRunElevated elevatedCall = null;
            bool blnRetValue;
            string strWorkflowVersion;

            arrRetunVals = new ArrayList();
            blnRetValue = false;
            strReturnMessage = string.Empty;
            strWorkflowVersion = string.Empty;
            try
            {
                // The delegate writes blnRetValue and strWorkflowVersion through closure capture,
                // which is how its results reach the code after RunWithElevatedPrivileges. An
                // exception inside it comes out of that call and lands in the catch blocks below.
                elevatedCall = delegate
                {
                  
                    WFServices.WFServices objWFServices;

                    objWFServices = new WFServices.WFServices();
                    // CombineUrl trims slashes at the join, so a site URL with or without a
                    // trailing '/' gives exactly one '/' before _vti_bin.
                    objWFServices.Url = CommonFunctions.CombineUrl(pstrSiteURL, "/_vti_bin/wfservices.asmx");
                    objWFServices.UseDefaultCredentials = true;
                    // blnRetValue is set only after this call returns, so any failure in the call
                    // leaves it false and leaves the version empty.
                    strWorkflowVersion = objWFServices.GetTalberenWorkflowVersion();
                    blnRetValue = true;
                };

                SPSecurity.RunWithElevatedPrivileges(elevatedCall);
            }
            catch (InvalidOperationException ex)
            {
                Logger.Error("Error occured: ", ex);
                blnRetValue = false;
                // For this exception type, the exception's own text is replaced by a localized
                // message that is used as a format string, with the site URL as argument {0}.
                strReturnMessage = string.Format(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common._BAL_IDS_WorkflowTestConnInvalidURI__), pstrSiteURL);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                blnRetValue = false;
                // Any other failure passes its raw message back in the second entry. Both catch
                // paths also log the full exception.
                strReturnMessage = ex.Message;
            }
            arrRetunVals.Add(blnRetValue);
            arrRetunVals.Add(strReturnMessage);
            arrRetunVals.Add(strWorkflowVersion);
            return arrRetunVals;
        }

        /// <summary>
        /// to get all the task list and workflow details for the list item
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrFileURL"></param>
        /// <param name="pstrUserName"></param>
        /// <param name="pstrAdminSiteURL"></param>
        public void GetItemWorkflowAndTask(string pstrSiteURL, string pstrFileURL, string pstrUserName, string pstrAdminSiteURL, DataSet dsetReturn)
        {
            // There is no try/catch in this method. Any exception, including one thrown inside the
            // elevated delegate, reaches the caller.
            Logger.Debug("Parameters:  pstrSiteURL: " + pstrSiteURL + ",pstrFileURL: " + pstrFileURL +
                               " pstrUserName: " + pstrUserName + ",pstrAdminSiteURL: " + pstrAdminSiteURL);
            DataSet dset = null;
            SPSecurity.RunWithElevatedPrivileges(
             delegate
                {
                    WFServices.WFServices objWFServices;

                    objWFServices = new WFServices.WFServices();
                    objWFServices.Url = CommonFunctions.CombineUrl(pstrSiteURL, "/_vti_bin/wfservices.asmx");
                    objWFServices.UseDefaultCredentials = true;

                    // The file URL is resolved to a list item so that its parent list ID and item
                    // ID, as strings, can identify it to the service. If the item is null, the
                    // next line throws.
                    SPListItem objItem = SPCommonFunctions.GetSPListItem(pstrSiteURL, pstrFileURL);

                    dset = objWFServices.getTaskListItemsForSharePointItem(objItem.ParentList.ID.ToString(), objItem.ID.ToString());
                    // A null DataSet, or one with no tables, adds nothing and the method returns
                    // normally.
                    if (dset != null)
                    {
                        if (dset.Tables.Count > 0)
                        {
                            string strAssgnStatus;
                            string strAssignmentActor;
                            DataRow drTasks;
                            DataTable dtbl;
                            DataTable dtblTasks;
                            DataTable dtblWorkFlow;
                            bool blnWFRetrieved;

                            strAssgnStatus = string.Empty;
                            strAssignmentActor = string.Empty;
                            drTasks = null;
                            dtbl = dset.Tables[0];
                            // dsetReturn must already contain tables named Tasks and WorkFlow with
                            // the columns written below. If either table is missing, the lookup
                            // gives null and NewRow then throws.
                            dtblTasks = dsetReturn.Tables["Tasks"];
                            dtblWorkFlow = dsetReturn.Tables["WorkFlow"];
                            // blnWFRetrieved stays true throughout, so each matching task also
                            // adds one WorkFlow row.
                            blnWFRetrieved = true;

                            foreach (DataRow dr in dtbl.Rows)
                            {
                                strAssgnStatus = dr["AssignmentStatus"].ToString();
                                // A row counts only if the actor equals pstrUserName and the
                                // status equals the localized assignment-status text, both
                                // compared ignoring case with the invariant culture. ToString
                                // turns a DBNull value into an empty string, which matches only an
                                // empty user name. The resource is looked up again for each row.
                                strAssignmentActor = dr["AssignmentActor"].ToString();
                                //task is pending for the user
                                if (strAssignmentActor.Equals(pstrUserName, StringComparison.InvariantCultureIgnoreCase) &&
                                    strAssgnStatus.Equals(SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Workflow_AssignmentStatus), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    drTasks = dtblTasks.NewRow();
                                    drTasks["Title"] = dr["TaskItemTitle"].ToString();
                                    drTasks["EditURL"] = dr["ItemCompletionUrl"].ToString();
                                    dtblTasks.Rows.Add(drTasks);
                                    if (blnWFRetrieved)
                                    {
                                        drTasks = null;
                                        drTasks = dtblWorkFlow.NewRow();
                                        drTasks["WorkFlowHistory"] = CommonFunctions.CombineUrl(pstrSiteURL, string.Format("_layouts/history.zentevex.aspx?View=RunningOrCompleted&ReferenceId={0}", dr["ReferenceId"].ToString()));
                                        drTasks["WorkFlowStart"] = string.Empty;
                                        dtblWorkFlow.Rows.Add(drTasks);
                                    }
                                }
                            }
                        }
                    }
                }
                );

        }

        /// <summary>
        /// Adds one row (Title, EditURL) to pdtblTasks for each task on the file that matches.
        /// Errors are logged and not rethrown, so the caller sees a failure as fewer rows or none,
        /// and rows added before the failure stay in the table.
        /// </summary>
        public void GetFileTasks(string pstrSiteURL, string pstrFileURL, string pstrCurrentUserName, string pstrCurrentUserLogginName, string pstrCultureInfo, DataTable pdtblTasks)
        {
            SPSecurity.CodeToRunElevated elevatedCall = null;

            try
            {
                Logger.Debug("Entering...");
                Logger.Debug("Parameters: pstrSiteURL" + pstrSiteURL + "pstrFileURL" + pstrFileURL + "pstrCurrentUserName" + pstrCurrentUserName +
                    "pstrCurrentUserLogginName " + pstrCurrentUserLogginName + "pstrCultureInfo" + pstrCultureInfo);
                elevatedCall = delegate
                {
                    WFServices.WFServices objWFServices;
                    DataSet dset;

                    objWFServices = new WFServices.WFServices();
                    objWFServices.Url = CommonFunctions.CombineUrl(pstrSiteURL, "/_vti_bin/wfservices.asmx");
                    objWFServices.UseDefaultCredentials = true;
                    SPListItem objItem = SPCommonFunctions.GetSPListItem(pstrSiteURL, pstrFileURL);
                    dset = objWFServices.getTaskListItemsForSharePointItem(objItem.ParentList.ID.ToString(), objItem.ID.ToString());
                    string strAssgnStatus;
                    string strAssignmentActor;
                    DataRow drTasks;
                    DataTable dtbl;

                    strAssgnStatus = string.Empty;
                    strAssignmentActor = string.Empty;
                    drTasks = null;
                    if (dset != null)
                    {
                        if (dset.Tables.Count > 0)
                        {
                            dtbl = dset.Tables[0];
                            Logger.Debug("Tasks count " + dtbl.Rows.Count);
                            foreach (DataRow dr in dtbl.Rows)
                            {
                                strAssgnStatus = dr["AssignmentStatus"].ToString();
                                strAssignmentActor = dr["AssignmentActor"].ToString();
                                Logger.Debug("task status " + strAssgnStatus + "strAssignmentActor" + strAssignmentActor);
                                // Here the localized status is fetched with the overload that
                                // takes the site URL. It is looked up twice per row: once for this
                                // log line and once for the match below.
                                Logger.Debug("task status from localized string" + SPResources.GetLocalizedString<string>(pstrSiteURL,Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Workflow_AssignmentStatus));
                                if (strAssgnStatus.Equals(SPResources.GetLocalizedString<string>(pstrSiteURL, Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Workflow_AssignmentStatus),
                                    StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Logger.Debug("Task status assigned to.");
                                    // A row matches if AssignmentActor equals either the display
                                    // name or the login name, ignoring case. The status check
                                    // above must pass first.
                                    if (strAssignmentActor.Equals(pstrCurrentUserName, StringComparison.InvariantCultureIgnoreCase) ||
                                        strAssignmentActor.Equals(pstrCurrentUserLogginName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        Logger.Debug("task assigned to current user.");
                                        drTasks = pdtblTasks.NewRow();
                                        drTasks["Title"] = dr["TaskItemTitle"].ToString();
                                        drTasks["EditURL"] = dr["ItemCompletionUrl"].ToString();
                                        pdtblTasks.Rows.Add(drTasks);
                                    }
                                }
                            }
                        }
                    }
                };
                // The delegate is only built inside the try, so an exception in the service call
                // or the row loop surfaces from this call and is logged by the catch.
                SPSecurity.RunWithElevatedPrivileges(elevatedCall);
            }
            catch (Exception e)
            {
                Logger.Error("Error occured: ", e);
            }
        }

        /// <summary>
        /// Fills pdtbl with the tasks the service returns for pstrUserName, keeping only those
        /// whose Context equals the ID of the web at pstrSiteURL. Errors are logged and not
        /// rethrown, and rows added before a failure remain.
        /// </summary>
        public void GetCurrentUserTasks(string pstrSiteURL, string pstrUserName, DataTable pdtbl)
        {
            SPSecurity.CodeToRunElevated elevatedCall = null;

            try
            {
                elevatedCall = delegate
                {
                    WFServices.WFServices objWFServices;
                    DataSet dset;

                    objWFServices = new WFServices.WFServices();
                    objWFServices.Url = CommonFunctions.CombineUrl(pstrSiteURL, "/_vti_bin/wfservices.asmx");
                    objWFServices.UseDefaultCredentials = true;
                    // No status filter applies here, unlike the two file methods. Every row
                    // returned for the user is a candidate, and the site context is the only test.
                    dset = objWFServices.getTaskListItemsForUser(pstrUserName);
                    string strAssgnStatus;
                    string strAssignmentActor;
                    DataRow drTasks;
                    string strContext;
                    string strCurrentSiteId;

                    strAssgnStatus = string.Empty;
                    strAssignmentActor = string.Empty;
                    drTasks = null;
                    strContext = string.Empty;
                    strCurrentSiteId = string.Empty;
                    if (dset != null)
                    {
                        if (dset.Tables.Count > 0)
                        {
                            // The site and web are opened inside the elevated delegate, so they
                            // are read with elevated rights, and only when the service returned at
                            // least one table. Both are disposed before the loop, and only the ID
                            // string is kept.
                            using (SPSite site = new SPSite(pstrSiteURL))
                            {
                                using (SPWeb web = site.OpenWeb())
                                {
                                    strCurrentSiteId = web.ID.ToString();
                                }
                            }
                            DataTable dtbl;

                            dtbl = dset.Tables[0];
                            foreach (DataRow dr in dtbl.Rows)
                            {
                                // Context is compared to web.ID.ToString() ignoring case, so an
                                // upper-case GUID still matches. A GUID written with braces or in
                                // another format would not match.
                                strContext = dr["Context"].ToString();
                                //filter based on the current site context
                                if (strCurrentSiteId.Equals(strContext, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    drTasks = pdtbl.NewRow();
                                    // pdtbl must already define all eight ows_ columns. Every
                                    // value except the workflow link is copied as the raw object,
                                    // not as a string.
                                    drTasks["ows_Created Date"] = dr["AssignedDate"];
                                    drTasks["ows_Title"] = dr["TaskItemTitle"];
                                    // AssignmentId fills both ows_Id and ows_UniqueId. Percent
                                    // complete is always 0 and priority is always empty.
                                    drTasks["ows_Id"] = dr["AssignmentId"];
                                    drTasks["ows_PercentComplete"] = 0;
                                    drTasks["ows_Priority"] = string.Empty;
                                    drTasks["ows_Status"] = dr["AssignmentStatus"];
                                    drTasks["ows_UniqueId"] = dr["AssignmentId"];
                                    drTasks["ows_WorkflowLink"] = dr["ItemCompletionUrl"].ToString();
                                    pdtbl.Rows.Add(drTasks);
                                }
                            }
                        }
                    }
                };

                SPSecurity.RunWithElevatedPrivileges(elevatedCall);
            }
            catch (Exception e)
            {
                Logger.Error("Error occured: ", e);
            }
        }
        /// <summary>Workflow return table columns</summary>
        public struct ReturnTableColumns
        {
            /// <summary>
            /// These constants equal the column names the methods above read from the service's
            /// table, but those methods use string literals instead. Changing a constant here does
            /// not change what the methods read.
            /// </summary>
            public const string AssignmentActor = "AssignmentActor";
            public const string AssignmentStatus = "AssignmentStatus";
            public const string ItemCompletionUrl = "ItemCompletionUrl";
            public const string TaskItemTitle = "TaskItemTitle";
            public const string ReferenceId = "ReferenceId";
            public const string AssignedDate = "AssignedDate";
            public const string AssignmentId = "AssignmentId";
            public const string Context = "Context";
        }
    }
}
