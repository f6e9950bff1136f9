/*
 * Backs the edit form for a workflow task in a SharePoint task list, where a user marks the task
 * complete. The task is found from the List GUID and the ID in the query string. Its
 * ows_WorkflowLink field points back to the item the workflow runs on, and OnLoad caches that
 * item's URL in strItemUrl. OnLoad also disables completion when the task is already done and, for
 * users who are not site admins, hides the controls when the item is flagged for auto or system
 * posting or has a parseable RunDateTime. The button handler depends on OnLoad having run first in
 * the same request, because it reads strItemUrl before marking the task Completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Talberen.ralneDor.Logging;
using System.Collections;
using Microsoft.SharePoint;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;
using System.Globalization;
using System.Threading;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.Workflows
{
    public class DataRunTaskEditForm : CentralWorkflowsPageBase
    {
        /// <summary>
        /// ASP.NET binds these protected fields to the markup controls with matching IDs, so
        /// renaming a field means renaming its control as well.
        /// </summary>
        protected Label lblMessage;
        protected DropDownList ddlStatus;
        protected Label lblStatus;
        protected Button btnCompleteTask;
        protected CheckBox chkTaskComplete;

        /// <summary>
        /// Set by GetListItemURL on every load and read by BtnCompleteTask_Click in the same
        /// request. It stays empty if loading failed before that call.
        /// </summary>
        string strItemUrl = string.Empty;
        /// <summary>
        /// Field names passed to GetListItemMetaInfo and shared across methods. GetListItemURL
        /// clears the list and adds ows_WorkflowLink, and callers then append their own fields. As
        /// a result, CheckIfScheduled queries only ows_WorkflowLink and RunDateTime.
        /// </summary>
        ArrayList alstFields = new ArrayList();

        protected override void InitializeCulture()
        {
            // The query-string culture is applied only when CentralSPVersion starts with "14".
            // Otherwise base.InitializeCulture keeps the default culture.
            if (Request.QueryString["CultureInfo"] != null && ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("14") )
            {
                String selectedCulture = Request.QueryString["CultureInfo"];
                if (string.IsNullOrEmpty(selectedCulture) == false)
                {
                    UICulture = selectedCulture;
                    Culture = selectedCulture;
                    // CreateSpecificCulture turns a neutral name such as "fr" into a specific
                    // culture such as "fr-FR", which number and date formatting need. The UI
                    // culture may stay neutral for resource lookup.
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(selectedCulture);
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(selectedCulture);

                }
            }

            base.InitializeCulture();
        }
        /// <summary>
        /// Event triggered at page load
        /// </summary>
        /// <param name="ea"></param>
        protected override void OnLoad(EventArgs ea)
        {
            try
            {
                // GetListItemURL runs on postbacks too, so strItemUrl is filled before
                // BtnCompleteTask_Click, which fires after OnLoad.
                DisableIfTaskComplete();
                GetListItemURL();
                // Site admins skip the posting and schedule checks, so their task controls stay
                // visible.
                if (!Web.CurrentUser.IsSiteAdmin) {
                    CheckIfAutoPost();
                    CheckIfScheduled();
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading, such as a missing List parameter or a workflow link
                // without a comma, transfers the user to the shared error page, which shows the
                // exception message.
                Logger.Error("Error occured: ", ex);
                string errorMsg = ex.Message.ToString();
                string errPageUrl = CommonFunctions.GetExceptionURL(errorMsg);
                Server.Transfer(errPageUrl);
            }

        }


        /// <summary>
        /// Event handler for button click 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BtnCompleteTask_Click(object sender, EventArgs e)
        {
            Logger.Debug("Entering...");

            Hashtable taskItemProps = new Hashtable();
            try
            {
                ScheduledJobService objSrvElement = new ScheduledJobService();
                // The queued job is updated first. If this call throws, the task is not marked
                // complete and the error appears in lblMessage.
                objSrvElement.UpdateQueuedJobForFile(strItemUrl);

                taskItemProps.Add("Status", "Completed");
                taskItemProps.Add("OutOfTheBoxWorkFlow", false);

                string taskItemUrl = GetTaskListItemURL();
                //Had to use UpdateWorkflowTask() instead of UpdateListItemProps()
                //Reason : Workflow task workflow is not triggered if we use Listservice to update Reports or Errors fields,
                //which sets the needed values on the WorkflowTask List
                SPCommonFunctions.UpdateWorkflowTask(Web.Url, taskItemUrl, taskItemProps);

                // After success, the button is disabled and the checkbox is ticked, so the form
                // cannot submit the same task again.
                lblMessage.Text = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.IDM_CompletedSuccessfully); ;
                lblMessage.CssClass = "ms-successcolor";
                btnCompleteTask.Enabled = false;
                chkTaskComplete.Checked = true;

                // The user returns to the task list only when the page was not opened with CallApp
                // and CentralSPVersion does not start with "14.". Passing false and calling
                // CompleteRequest ends the request without the ThreadAbortException that a
                // redirect with true would raise.
                if (Request.QueryString["CallApp"] == null && !ConfigurationSettings.AppSettings["CentralSPVersion"].ToString().StartsWith("14."))
                {
                    Response.Redirect(CommonFunctions.CombineUrl(Web.Url, "Lists/Tasks/AllItems.aspx"), false);
                    Context.ApplicationInstance.CompleteRequest();
                }

            }
            catch (Exception ex)
            {
                // Errors are shown inline here, not on the error page, so the user stays on the
                // form.
                Logger.Error("Error occured: ", ex);
                string errorMsg = ex.Message.ToString();
                lblMessage.Text = errorMsg;
                lblMessage.CssClass = "ms-error";
            }

            Logger.Debug("Exiting...");

        }

        /// <summary>
        /// Gets main item ulr based on task url from central workflow.
        /// </summary>
        /// <returns></returns>
        private string GetListItemURL()
        {
            Logger.Debug("Entering...");
            // Convert.ToInt32 returns 0 when ID is absent. A missing List value leaves strList
            // empty, and the Guid constructor then throws FormatException.
            int itemid = Convert.ToInt32(Request.QueryString["ID"]);
            string strList = string.Empty;
            if (Request.QueryString["List"] != null)
            {
                strList = Server.UrlDecode(Request.QueryString["List"].ToString());
            }
            Guid listResourceID = new Guid(strList);
            string taskListItemUrl = SPCommonFunctions.GetListItemUrl(Web.Url, listResourceID, itemid);

            alstFields.Clear();
            alstFields.Add("ows_WorkflowLink");
            Hashtable taskItemProps = SPCommonFunctions.GetListItemMetaInfo(Web.Url, taskListItemUrl, alstFields);
            string itemUrlString = taskItemProps["ows_WorkflowLink"].ToString();
            // The link field holds a URL followed by a comma and a description, and only the part
            // before the first comma is kept. For example, "ItemUrl, Title" becomes "ItemUrl".
            // Without a comma, IndexOf returns -1 and Substring throws.
            itemUrlString = itemUrlString.Substring(0, itemUrlString.IndexOf(","));

            strItemUrl = itemUrlString;
            Logger.Debug("Exiting...");
            return itemUrlString;

        }

        /// <summary>
        /// Check whether the job is submitted for autopost/System Post, if yes hide the task controls and show a message
        /// </summary>
        private bool CheckIfAutoPost()
        {
            bool isAutoPost = false;
            bool isSystemPost = false;
            string listItemPath = GetListItemURL();
            // The list already holds ows_WorkflowLink from GetListItemURL, so this query fetches
            // three fields.
            alstFields.Add("AutoPost");
            alstFields.Add("SystemPost");
            Hashtable listItemProps = SPCommonFunctions.GetListItemMetaInfo(Web.Url, listItemPath, alstFields);
            if (listItemProps["AutoPost"] != null)
            {
                // Convert.ToBoolean on a string accepts only "True" or "False", ignoring case. Any
                // other text throws FormatException, which ends in the OnLoad catch.
                isAutoPost = Convert.ToBoolean(listItemProps["AutoPost"].ToString());
            }

            if (listItemProps["SystemPost"] != null)
            {
                isSystemPost = Convert.ToBoolean(listItemProps["SystemPost"].ToString());
            }

            // Either flag on its own hides the status dropdown, the complete button and the status
            // label.
            if (isAutoPost || isSystemPost)
            {
                ddlStatus.Visible = false;
                btnCompleteTask.Visible = false;
                lblStatus.Visible = false;
                lblMessage.Text = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_AutoPostRunTaskError); ;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check whether the job is scheduled and has RundateTime Value
        /// DateTime will not be null only in case of schedule jobs
        /// Manual Job will not store DateTime value in the Item.
        /// </summary>
        private bool CheckIfScheduled()
        {
            bool isSchedule = false;
            string listItemPath = GetListItemURL();
            alstFields.Add("RunDateTime");
            Hashtable listItemProps = SPCommonFunctions.GetListItemMetaInfo(Web.Url, listItemPath, alstFields);
            // The item counts as scheduled only when RunDateTime holds a non-empty value that
            // DateTime.TryParse accepts. Text that does not parse leaves the controls visible.
            if (listItemProps["RunDateTime"] != null && !string.IsNullOrEmpty(listItemProps["RunDateTime"].ToString()))
            {
                string runTime = listItemProps["RunDateTime"].ToString();
                DateTime dateTime;
                bool result = DateTime.TryParse(runTime, out dateTime);
                if (result)
                {
                    ddlStatus.Visible = false;
                    btnCompleteTask.Visible = false;
                    lblStatus.Visible = false;
                    lblMessage.Text = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_AutoPostRunTaskError);
                    lblMessage.CssClass = "ms-error";
                    isSchedule = true;
                }
            }
            return isSchedule;
        }

        /// <summary>
        /// Method to Disable Complete Task button and display the error message if task is already complete
        /// </summary>
        private void DisableIfTaskComplete()
        {
            Logger.Debug("Entering...");
            string itemUrl = GetTaskListItemURL();
            // A fresh field list is used here, so the shared alstFields is left untouched.
            Hashtable listItemProps = SPCommonFunctions.GetListItemMetaInfo(Web.Url, itemUrl, new ArrayList() { "ows_Completed" });
            // If the field is missing, the Hashtable returns null and ToString throws, which ends
            // in the OnLoad catch. A completed task only has its button disabled, not hidden.
            if (Convert.ToBoolean(listItemProps["ows_Completed"].ToString()))
            {
                btnCompleteTask.Enabled = false;
                lblMessage.Text = SPResources.GetLocalizedString<string>(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Messages_IDM_TaskAlreadyComplete); ;
                lblMessage.CssClass = "ms-error";
            }
            Logger.Debug("Exiting...");
        }

        /// <summary>
        /// Method to Get the URL of current task from List URL and Item ID
        /// </summary>
        /// <returns></returns>
        private string GetTaskListItemURL()
        {
            Logger.Debug("Entering...");
            // This resolves the task item's own URL from the list GUID and item ID. GetListItemURL
            // then follows this item's workflow link to the item the workflow runs on.
            int itemid = Convert.ToInt32(Request.QueryString["ID"]);
            string strList = string.Empty;
            if (Request.QueryString["List"] != null)
            {
                strList = Server.UrlDecode(Request.QueryString["List"].ToString());
            }
            Guid listResourceID = new Guid(strList);
            string taskListItemURL = SPCommonFunctions.GetListItemUrl(Web.Url, listResourceID, itemid);
            Logger.Debug("Exiting...");
            return taskListItemURL;

        }

    }
}
