/*
 * An ASMX web service that lets clients advance SharePoint workflow tasks attached to a document
 * and update the document's template fields. Each task method follows the same path. It opens the
 * site and web from the given URL and resolves the document item. It takes the last entry in that
 * item's Tasks collection and finds that task in the web's list titled "Tasks". It then passes a
 * Hashtable of field values to SPWorkflowTask.AlterTask and returns the result. The task methods
 * differ only in the values they write, and nothing is shared between calls.
 * GetItemWorkFLowAndTask delegates to WorkflowManager, and SPFileRepublish checks the caller's
 * view right before writing with elevated rights.
 */
using System;
using System.Data;
using System.Web;
using System.Collections;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using System.IO;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using Microsoft.SharePoint.Utilities;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Workflow related web methods
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class WSWorkflow : System.Web.Services.WebService
    {
        /// <summary>
        /// To complete the Task
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="strFileURL"></param>
        /// <param name="pstrComments"></param>
        /// <param name="pblnTaskStatus"></param>
        /// <returns></returns>
        [WebMethod]
        public bool SPReviewTaskComplete(string pstrSiteURL, string strFileURL, string pstrComments, bool pblnTaskStatus)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrSiteURL: " + pstrSiteURL + ",strFileURL: " + strFileURL + ",pstrComments: " + pstrComments + ",pblnTaskStatus: " + pblnTaskStatus);

            // Stays false unless AlterTask reports success. On failure the exception propagates
            // instead, so false reaches the client only when AlterTask itself returns it.
            bool blnTaskAltered = false;
            string fileName;
            SPListItem li;
            // Declared outside the try so the finally block can dispose whatever was opened before
            // a failure; null means that object was never created.
            SPSite site = null;
            SPWeb web = null;
            try
            {
                site = new SPSite(pstrSiteURL);
                string webName = SPCommonFunctions.GetSiteNameFromSiteURL(pstrSiteURL);
                // The web to open is named by SPCommonFunctions.GetSiteNameFromSiteURL applied to
                // the same URL that built the SPSite, so both must refer to the same site.
                web = site.OpenWeb(webName);
                // Lets the task item be written from a web-service request. It is set back to
                // false only after AlterTask returns; an exception skips that step and leaves
                // disposal to the finally block.
                web.AllowUnsafeUpdates = true;
                // The list titled Tasks is found by title, and its ID is turned into a string and
                // parsed back into a Guid, so dl is that same list. The variable fileName is then
                // reused for the document URL.
                fileName = Convert.ToString(web.Lists["Tasks"].ID);
                SPList dl = web.Lists[new Guid(fileName)];
                fileName = strFileURL;
                // Resolves the document by its URL; strFileURL must point to an item in the web
                // opened above.
                SPListItem item = web.GetListItem(fileName);
                // The entry at the last index is treated as the current task: with Count 3 the
                // index is 2. An item with no workflow tasks gives index -1, which throws and is
                // logged and rethrown below.
                Int32 iItem = item.Tasks[item.Tasks.Count - 1].ID;
                // Assumes the task is stored in the list titled Tasks; GetItemById throws when no
                // item there has this ID.
                li = dl.GetItemById(iItem);
                Hashtable htData = new Hashtable();
                // Status and ralneDorWorkflowOutcome always receive the same word, Approved or
                // Rejected, chosen by the flag.
                if (pblnTaskStatus == true)
                {
                    htData["Status"] = "Approved";
                    htData["ralneDorWorkflowOutcome"] = "Approved";
                }
                else
                {
                    htData["Status"] = "Rejected";
                    htData["ralneDorWorkflowOutcome"] = "Rejected";
                }
                Logger.Debug("Task status:" + htData["Status"].ToString());
                // Appends the caller's text to the document's Comments property with " ; " between
                // them. For example, "Checked" plus "OK" gives "Checked ; OK". If the property is
                // absent, Convert.ToString yields an empty string, giving " ; OK".
                htData["ralneDorComments"] = Convert.ToString(item.File.Properties["Comments"]) + " ; " + pstrComments;
                // True asks for a synchronous alteration, so the task fields are written before
                // this method returns; the boolean result is passed straight back to the SOAP
                // client.
                blnTaskAltered = SPWorkflowTask.AlterTask(li, htData, true);
                web.AllowUnsafeUpdates = false;
                Logger.Debug("Exiting...");
                return blnTaskAltered;
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so the client receives a SOAP fault rather
                // than a false result.
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
            finally
            {
                // The SPSite and SPWeb are created per call here and must be disposed on every
                // path, including after a failed lookup.
                if (site != null)
                {
                    site.Dispose();
                }
                if (web != null)
                {
                    web.Dispose();
                }
            }
        }

        /// <summary>
        /// To complete the Task
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="strFileURL"></param>
        /// <param name="pstrComments"></param>
        /// <param name="pblnTaskStatus"></param>
        /// <param name="pstrSystemUsageLevel"></param>
        /// <returns></returns>
        [WebMethod]
        public bool SPReviewTaskComplete_QS(string pstrSiteURL, string strFileURL, string pstrComments, bool pblnTaskStatus, string pstrSystemUsageLevel)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrSiteURL: " + pstrSiteURL + ",strFileURL: " + strFileURL + ",pstrComments: " + pstrComments + ",pblnTaskStatus: " + pblnTaskStatus + ",pstrSystemUsageLevel: " + pstrSystemUsageLevel);

            // Same behaviour as SPReviewTaskComplete, with an extra usage-level value written on
            // approval.
            bool blnTaskAltered = false;
            string fileName;
            SPListItem li;
            SPSite site = null;
            SPWeb web = null;
            try
            {
                site = new SPSite(pstrSiteURL);
                string webName = SPCommonFunctions.GetSiteNameFromSiteURL(pstrSiteURL);
                web = site.OpenWeb(webName);
                web.AllowUnsafeUpdates = true;
                fileName = Convert.ToString(web.Lists["Tasks"].ID);
                SPList dl = web.Lists[new Guid(fileName)];
                fileName = strFileURL;
                SPListItem item = web.GetListItem(fileName);
                // Same current-task rule: the last entry in item.Tasks, which throws if the
                // document has no tasks.
                Int32 iItem = item.Tasks[item.Tasks.Count - 1].ID;
                li = dl.GetItemById(iItem);
                Hashtable htData = new Hashtable();
                if (pblnTaskStatus == true)
                {
                    htData["Status"] = "Approved";
                    htData["ralneDorWorkflowOutcome"] = "Approved";
                    // SystemUsageLevel is written only on approval; a rejection leaves that task
                    // field unchanged.
                    htData["SystemUsageLevel"] = pstrSystemUsageLevel;
                }
                else
                {
                    htData["Status"] = "Rejected";
                    htData["ralneDorWorkflowOutcome"] = "Rejected";
                }
                Logger.Debug("Task status:" + htData["Status"].ToString());
                // Comments are appended to the document's existing Comments value with the same "
                // ; " separator as in SPReviewTaskComplete.
                htData["ralneDorComments"] = Convert.ToString(item.File.Properties["Comments"]) + " ; " + pstrComments;
                blnTaskAltered = SPWorkflowTask.AlterTask(li, htData, true);
                web.AllowUnsafeUpdates = false;
                Logger.Debug("Exiting...");
                return blnTaskAltered;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
            finally
            {
                if (site != null)
                {
                    site.Dispose();
                }
                if (web != null)
                {
                    web.Dispose();
                }
            }
        }

        /// <summary>
        /// To Get file Tasks based on Url
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="pstrFileURL"></param>
        /// <param name="pstrDocumentLibrary"></param>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        [WebMethod]
        public DataSet GetItemWorkFLowAndTask(string pstrSiteURL, string pstrFileURL, string pstrDocumentLibrary, string pstrUserName)
        {
            // The raw user name is first converted into the site's account-name form; the returned
            // DataSet is built entirely by WorkflowManager from the site URL, file URL and that
            // account name.
            pstrUserName = SPCommonFunctions.GetUserAccountName(pstrUserName, pstrSiteURL);
            WorkflowManager objWorkflowManager = new WorkflowManager();
            return objWorkflowManager.GetItemWorkflowAndTask(pstrSiteURL, pstrFileURL, pstrUserName);
        }

        /// <summary>
        /// To complete the Review and Run Task
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="strFileURL"></param>
        /// <param name="pstrComments"></param>
        /// <returns></returns>
        [WebMethod]
        public bool SPDataReviewRunTaskInProgress(string pstrSiteURL, string strFileURL, string pstrComments)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrSiteURL: " + pstrSiteURL + ",strFileURL: " + strFileURL + ",pstrComments: " + pstrComments);

            // Moves the current task to an intermediate state instead of closing it, so the
            // workflow can wait for a later completion call.
            bool blnTaskAltered = false;
            string fileName;
            SPListItem li;
            SPSite site = null;
            SPWeb web = null;
            try
            {
                site = new SPSite(pstrSiteURL);
                string webName = SPCommonFunctions.GetSiteNameFromSiteURL(pstrSiteURL);
                web = site.OpenWeb(webName);
                web.AllowUnsafeUpdates = true;
                fileName = Convert.ToString(web.Lists["Tasks"].ID);
                SPList dl = web.Lists[new Guid(fileName)];
                fileName = strFileURL;
                SPListItem item = web.GetListItem(fileName);
                Int32 iItem = item.Tasks[item.Tasks.Count - 1].ID;
                li = dl.GetItemById(iItem);
                Hashtable htData = new Hashtable();
                // The task is marked In Progress while its outcome field already reads Approved. A
                // later call to SPDataReviewRunTaskComplete overwrites both.
                htData["Status"] = "In Progress";
                htData["ralneDorWorkflowOutcome"] = "Approved";
                // PercentComplete is stored as a fraction of one, so 0.5 displays as 50%.
                htData["PercentComplete"] = 0.5;
                htData["ralneDorComments"] = Convert.ToString(item.File.Properties["Comments"]) + " ; " + pstrComments;
                blnTaskAltered = SPWorkflowTask.AlterTask(li, htData, true);
                // Here the status is logged after AlterTask has run, so a failure in AlterTask
                // skips this log line.
                Logger.Debug("Task status:" + htData["Status"].ToString());
                web.AllowUnsafeUpdates = false;
                Logger.Debug("Exiting...");
                return blnTaskAltered;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
            finally
            {
                if (site != null)
                {
                    site.Dispose();
                }
                if (web != null)
                {
                    web.Dispose();
                }
            }
        }

        /// <summary>
        /// To complete the Review and Run Task
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="strFileURL"></param>
        /// <param name="pstrComments"></param>
        /// <returns></returns>
        [WebMethod]
        public bool SPDataReviewRunTaskComplete(string pstrSiteURL, string strFileURL, string pstrComments)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrSiteURL: " + pstrSiteURL + ",strFileURL: " + strFileURL + ",pstrComments: " + pstrComments);

            bool blnTaskAltered = false;
            string fileName;
            SPListItem li;
            SPSite site = null;
            SPWeb web = null;
            try
            {
                site = new SPSite(pstrSiteURL);
                string webName = SPCommonFunctions.GetSiteNameFromSiteURL(pstrSiteURL);
                web = site.OpenWeb(webName);
                web.AllowUnsafeUpdates = true;
                fileName = Convert.ToString(web.Lists["Tasks"].ID);
                SPList dl = web.Lists[new Guid(fileName)];
                fileName = strFileURL;
                SPListItem item = web.GetListItem(fileName);
                Int32 iItem = item.Tasks[item.Tasks.Count - 1].ID;
                li = dl.GetItemById(iItem);
                Hashtable htData = new Hashtable();
                // Status and outcome both become Completed, closing the task that
                // SPDataReviewRunTaskInProgress left at half progress.
                htData["Status"] = "Completed";
                htData["ralneDorWorkflowOutcome"] = "Completed";
                // The fraction 1 means 100% complete.
                htData["PercentComplete"] = 1;

                htData["ralneDorComments"] = Convert.ToString(item.File.Properties["Comments"]) + " ; " + pstrComments;
                blnTaskAltered = SPWorkflowTask.AlterTask(li, htData, true);
                Logger.Debug("Task status:" + htData["Status"].ToString());
                web.AllowUnsafeUpdates = false;
                Logger.Debug("Exiting...");
                return blnTaskAltered;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
            finally
            {
                if (site != null)
                {
                    site.Dispose();
                }
                if (web != null)
                {
                    web.Dispose();
                }
            }
        }

        /// <summary>
        /// To reassign the Tasks
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="strFileURL"></param>
        /// <param name="pstrAssignedTo"></param>
        /// <param name="pstrComments"></param>
        /// <returns></returns>
        [WebMethod]
        public bool SPReviewTaskReassign(string pstrSiteURL, string strFileURL, string pstrAssignedTo, string pstrComments)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrSiteURL: " + pstrSiteURL + ",strFileURL: " + strFileURL + ",pstrAssignedTo: " + pstrAssignedTo + ",pstrComments: " + pstrComments);

            bool blnTaskAltered = false;
            string fileName;
            SPListItem li;
            SPSite site = null;
            SPWeb web = null;
            try
            {
                site = new SPSite(pstrSiteURL);
                string webName = SPCommonFunctions.GetSiteNameFromSiteURL(pstrSiteURL);
                web = site.OpenWeb(webName);
                web.AllowUnsafeUpdates = true;
                fileName = Convert.ToString(web.Lists["Tasks"].ID);
                SPList dl = web.Lists[new Guid(fileName)];
                fileName = strFileURL;
                SPListItem item = web.GetListItem(fileName);
                Int32 iItem = item.Tasks[item.Tasks.Count - 1].ID;
                li = dl.GetItemById(iItem);
                // The assignee string is written to AssignedTo exactly as the caller sent it, with
                // no lookup or reformatting. Its form must therefore already be one the AssignedTo
                // field accepts.
                string id = pstrAssignedTo;
                Hashtable htData = new Hashtable();
                // Reassigned is the status value set here; the workflow's reaction to it depends
                // on the task's workflow.
                htData["Status"] = "Reassigned";
                htData["AssignedTo"] = id;
                htData["ralneDorComments"] = Convert.ToString(item.File.Properties["Comments"]) + " ; " + pstrComments;
                Logger.Debug("Task status:" + htData["Status"].ToString());
                // The task fields are altered synchronously, as in the other task methods, and the
                // result is returned unchanged.
                blnTaskAltered = SPWorkflowTask.AlterTask(li, htData, true);
                web.AllowUnsafeUpdates = false;
                Logger.Debug("Exiting...");
                return blnTaskAltered;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured: ", ex);
                throw ex;
            }
            finally
            {
                if (site != null)
                {
                    site.Dispose();
                }
                if (web != null)
                {
                    web.Dispose();
                }
            }
        }      

        /// <summary>
        /// To republish the File
        /// </summary>
        /// <param name="pstrSiteURL"></param>
        /// <param name="strFileURL"></param>
        /// <param name="pstrDataTemplatePath"></param>
        /// <param name="pstrDataTemplateVersion"></param>
        /// <returns></returns>
        [WebMethod]
        public bool SPFileRepublish(string pstrSiteURL, string strFileURL, string pstrDataTemplatePath, string pstrDataTemplateVersion)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  pstrSiteURL: " + pstrSiteURL + ",strFileURL: " + strFileURL + ",pstrDataTemplatePath: " + pstrDataTemplatePath + ",pstrDataTemplateVersion: " + pstrDataTemplateVersion);

            // Unlike the task methods, this method reports every failure, including a denied
            // permission check, as false and never throws to the client.
            bool blnTaskAltered = false;
            SPSite site = null;
            SPWeb web = null;
            try
            {
                // The caller must be able to open the file. Edit rights are not asked for: while a
                // CENTRAL workflow runs, the item grants its author and reviewer Reader only, and
                // the update below runs elevated for that reason.
                using (SPSite userSite = new SPSite(pstrSiteURL))
                using (SPWeb userWeb = userSite.OpenWeb(SPCommonFunctions.GetSiteNameFromSiteURL(pstrSiteURL)))
                {
                    // The check runs under the calling user's identity because userSite is opened
                    // normally; without ViewListItems it throws UnauthorizedAccessException, which
                    // the catch below turns into false.
                    if (!userWeb.GetListItem(strFileURL).DoesUserHavePermissions(SPBasePermissions.ViewListItems))
                    {
                        throw new UnauthorizedAccessException();
                    }
                }
                // Only opening the site and web happens inside the elevated delegate. Objects
                // created there keep the elevated identity, so the update below still runs with
                // those rights after the delegate returns.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        // Reset inside the delegate so the flag is false again before the elevated
                        // objects are opened.
                        blnTaskAltered = false;
                        site = new SPSite(pstrSiteURL);
                        string webName = SPCommonFunctions.GetSiteNameFromSiteURL(pstrSiteURL);
                        web = site.OpenWeb(webName);
                    });
                web.AllowUnsafeUpdates = true;
                // The item is fetched again through the elevated web, so the write does not depend
                // on the caller's own rights to the document.
                SPListItem li = web.GetListItem(strFileURL);
                li["DataTemplatePath"] = pstrDataTemplatePath;
                li["DataTemplateVersion"] = pstrDataTemplateVersion;
                // SystemUpdate writes the fields without changing the Modified and Modified By
                // values; true asks for a new item version.
                li.SystemUpdate(true);
                // Set only after SystemUpdate succeeds, so an exception in the write leaves the
                // result false.
                blnTaskAltered = true;                
                web.AllowUnsafeUpdates = false;
            }
            catch (Exception ex)
            {
                // Logged and converted to false so the client always gets a boolean answer.
                Logger.Error("Error occured: ", ex);
                blnTaskAltered = false;
            }
            finally
            {
                if (site != null)
                {
                    site.Dispose();
                }
                if (web != null)
                {
                    web.Dispose();
                }
            }
            // Logged on every path, because the return sits after the try, catch and finally
            // blocks.
            Logger.Debug("Exiting...");
            return blnTaskAltered;
        }

        /// <summary>
        /// To Get The User Id From Name
        /// </summary>
        /// <param name="site"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        private int GetUserIdFromName(SPWeb site, string userName)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  site: " + site.Url + ",UserName: " + userName);
            // Searches every principal type and every source for the name. The null argument means
            // no user collection is given; false means the input is not treated as an email
            // address only.
            SPPrincipalInfo info = SPUtility.ResolvePrincipal(site, userName, SPPrincipalType.All, SPPrincipalSource.All, null, false);
            if (info == null)
            {
                // -1 signals an unresolved name; callers receive it as a number rather than an
                // exception.
                return -1;
            }
            return info.PrincipalId;
        }
        /// <summary>
        /// To Get Formatted UserName
        /// </summary>
        /// <param name="site"></param>
        /// <param name="pstrAssignedTo"></param>
        /// <returns></returns>
        private string GetFormattedSPUser(SPWeb site, string pstrAssignedTo)
        {
            Logger.Debug("Entering...");
            Logger.Debug("Parameters:  site: " + site.Url + ",pstrAssignedTo: " + pstrAssignedTo);
            // An unresolved name yields -1 here, and that value is still used to build the string.
            int intUserid = GetUserIdFromName(site, pstrAssignedTo);
            string strUserId = intUserid.ToString();
            string id = strUserId + ";#" + pstrAssignedTo;
            Logger.Debug("Exiting...");
            return id;
        }
    }
}
